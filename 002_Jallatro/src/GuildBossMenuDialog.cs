/*
 * Shows the guild boss levels and lets the player refresh the data or open the loot dialog. Awake
 * registers the dialog on GuildBossHelper and starts a once-per-second coroutine that updates the
 * last-updated text and the refresh button. Initialize and the refresh button both ask the helper
 * to poll. While a poll is pending, the dialog clears its rows, stops the coroutine and disables
 * input; ReenableDialog restarts the coroutine and repopulates. Close stops the coroutine and
 * clears the helper's reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Entry;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GuildBossMenuDialog : BaseDialog
{
	public Text statusText;
	public LayoutGroup itemLayout;
	public GameObject itemPrefab;
	public Button refreshButton;
	public Button lootButton;

	/// <summary>
	/// Handle of the running refresh loop, kept so the loop can be stopped before another is
	/// started.
	/// </summary>
	private Coroutine m_refreshCoroutine;

	protected override void Awake()
	{
		base.Awake();

		GuildBossHelper.instance.activeMenuDialog = this;

		m_refreshCoroutine = StartCoroutine(RefreshEverySecond());
	}

	public override void Close()
	{
		if (m_refreshCoroutine != null) StopCoroutine(m_refreshCoroutine);
		GuildBossHelper.instance.activeMenuDialog = null;

		base.Close();
	}

	private IEnumerator RefreshEverySecond()
	{
		while (true)
		{
			// Don't display messages while there's a poll pending
			if (GuildBossHelper.instance.pollPending == false)
			{
				RefreshStatusText();
				RefreshRefreshButton();
			}
			
			yield return new WaitForSeconds(1.0f);
		}
	}

	public override void OnUnstack(bool refreshDialog = false)
	{
		base.OnUnstack(refreshDialog);

		// The old loop is stopped before a new one starts, so only one loop runs after returning
		// from a stacked dialog.
		if (m_refreshCoroutine != null) StopCoroutine(m_refreshCoroutine);
		m_refreshCoroutine = StartCoroutine(RefreshEverySecond());
		
		Initialize();
	}
	
	public void Initialize()
	{
		MonoBehaviourSingleton<FTUEManager>.instance.TryTriggerContextualFTUEGuildBoss();
		
		// Initial poll 
		GuildBossHelper.instance.PollGuildBossBattles(false);

		// Disable until we get a response from the poll, then update the initial values
		if (GuildBossHelper.instance.pollPending)
		{
			DisableDialog();
		}
		else
		{
			Populate();
		}
	}

	private void DisableDialog()
	{
		statusText.text = LocalizationHelper.Instance.GetText("GuildBossMenuDialog_Refreshing");
		
		GameObjectUtil.DestroyChildren(itemLayout.gameObject);
		
		// The loop stopped here is started again by ReenableDialog.
		if (m_refreshCoroutine != null) StopCoroutine(m_refreshCoroutine);

		DisableAllSelectableComponents();
	}

	public void ReenableDialog()
	{
		ReenableSelectableComponents();
		statusText.text = string.Empty;
		
		m_refreshCoroutine = StartCoroutine(RefreshEverySecond());
		Populate();
	}

	private void Populate()
	{
		PopulateScrollPanel();
		PopulateButtonPanel();
	}

	private void PopulateScrollPanel()
	{
		GameObjectUtil.DestroyChildren(itemLayout.gameObject);
		
		List<string> availableLevelNames = GuildBossHelper.instance.GetDefaultLevels();

		if (availableLevelNames != null)
		{
			foreach (string levelName in availableLevelNames)
			{
				// Level names without an entry in the helper get no row.
				GuildBossLevelEntry levelEntry = GuildBossHelper.instance.GetLevelEntry(levelName);

				if (levelEntry == null)
				{
					continue;
				}

				GameObject menuItemGameObject = UIUtil.AddChild(itemLayout.gameObject, itemPrefab, false);
				GuildBossMenuItem menuItem = GameObjectUtil.GetComponent<GuildBossMenuItem>(menuItemGameObject, false);
				
				if (menuItem)
				{
					menuItem.Populate(levelEntry);
				}
			}
		}
	}

	private void PopulateButtonPanel()
	{
		bool showRedDot = GuildBossHelper.instance.ShouldShowRedDot();
		UIUtil.SetNotificationDotVisibility(lootButton.gameObject, showRedDot);
		// The loot button is usable only while the red dot is shown.
		lootButton.interactable = showRedDot;
		
		RefreshRefreshButton();
	}

	private void RefreshStatusText()
	{
		int lastPollTimeElapsed = TimeHelper.instance.GetTimeElapsedSinceEvent(GuildBossHelper.instance.lastPollTimestamp);

		// The text is left unchanged when no time has elapsed since the last poll (zero or less).
		if (lastPollTimeElapsed > 0)
		{
			string timeSinceLastPoll = TimeUtil.FormatTimeRemaining(lastPollTimeElapsed, 2, false, false);
			statusText.text = LocalizationHelper.Instance.GetText("GuildBossMenuDialog_LastUpdated", new Dictionary<string, string>() { {"timeSince", timeSinceLastPoll} });
		}
	}

	private void RefreshRefreshButton()
	{
		// Enabled once the cooldown to the next allowed poll has reached zero or below.
		refreshButton.interactable = GuildBossHelper.instance.GetTimeLeftToNextAvailablePoll() <= 0;
	}

	public void OnRefreshButtonClick()
	{
		// Checked again here because the button state is refreshed only once a second and can lag
		// behind the cooldown.
		if (GuildBossHelper.instance.GetTimeLeftToNextAvailablePoll() <= 0)
		{
			GuildBossHelper.instance.PollGuildBossBattles(false);
			
			// Disable until we get a response from the poll, then update the initial values
			if (GuildBossHelper.instance.pollPending)
			{
				DisableDialog();
			}
		}
	}

	public void OnLootButtonClick()
	{
		GuildBossLootDialog guildBossLootDialog = DialogManager.instance.StackDialog<GuildBossLootDialog>();
		// The loot dialog is populated right after stacking, so its list reflects the helper's
		// current loot.
		guildBossLootDialog.Populate();
	}
}

/*
 * Shows the result screen after a guild boss battle for the level the helper reports as in
 * progress. Start shows the boss and an updating status and hides the other panels. Update then
 * waits until the entry's battleProgressUpdated flag is true. At that point it fills the squad,
 * progress, damage and button panels and plays the boss animation, and it does this only once. The
 * buttons either start another battle on the same entry or queue the boss menu action and load the
 * city scene.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Entry;
using Jallatro.Data.Idle;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GuildBossCompleteDialog : BaseDialog
{
	public GameObject bossPanel;
	public UnitItemPreviewPanel bossPreview;
	public GameObject squadPanel;
	public GuildBossSquadPanel squadLayout;
	public GameObject progressPanel;
	public ProgressBarBehaviour progressBar;
	public GameObject damagePanel;
	public Text damageText;
	public LayoutGroup damageGrid;
	public GameObject damageGridItemPrefab;
	public GameObject buttonPanel;
	public Button fightAgainButton;
	public Button backToCityButton;
	public GameObject statusPanel;
	public Text statusText;

	/// <summary>
	/// Level entry read once in Start; every panel builder and button handler reads from it.
	/// </summary>
	private GuildBossLevelEntry m_entry;
	/// <summary>
	/// Guards Update so the result panels are built once, rather than on every frame the progress
	/// flag is true.
	/// </summary>
	private bool m_resultsShown;
	
	public override string GetDefaultTitleText()
	{
		return string.Empty;
	}

	public override void OnUnstack(bool refreshDialog = false)
	{
		base.OnUnstack(refreshDialog);

		// Only the squad panel is rebuilt when this dialog returns from a stacked one; the other
		// panels keep their content.
		if (refreshDialog)
		{
			PopulateSquadPanel();
		}
	}
	
	protected override void Start()
	{
		base.Start();
		Camera level3DCamera = CameraUtil.GetMainCamera();
		Camera ui2DCamera = CameraUtil.GetUICamera();
		
		// The 3D camera is turned off only when a UI camera exists to draw this dialog.
		if (level3DCamera != null && ui2DCamera != null)
		{
			level3DCamera.enabled = false;
		}

		m_entry = GuildBossHelper.instance.levelInProgress;

		statusPanel.SetActive(true);
		statusText.text = LocalizationHelper.Instance.GetText("GuildBossCompleteDialog_Updating");
		PopulateBossPanel();
		
		squadPanel.SetActive(false);
		progressPanel.SetActive(false);
		damagePanel.SetActive(false);
		buttonPanel.SetActive(false);
	}

	private void Update()
	{
		// Results appear on the first frame the entry reports updated battle progress; until then
		// only the boss panel and the updating status are visible.
		if (!m_resultsShown && m_entry.battleProgressUpdated)
		{
			statusPanel.SetActive(false);
			PopulateSquadPanel();
			PopulateProgressPanel();
			PopulateDamagePanel();
			PopulateButtonPanel();
			PlayBossAnimation();

			m_resultsShown = true;
		}
	}

	private void PopulateBossPanel()
	{
		bossPanel.SetActive(true);

		UnitItemModel bossUnitItem = m_entry.GetLeaderUnitItem();
		if (bossUnitItem != null)
		{
			// The callback is assigned before Populate so it is already in place when the preview
			// reports its unit object loaded.
			bossPreview.onUnitGameObjectLoadCallback = () =>
			{
				// Apply modifiers and attach equipment after unit object has been created
				GameObject bossUnitGameObject = bossPreview.unit;
				bossUnitGameObject = m_entry.ApplyBossModifiers(bossUnitGameObject, false);
				bossUnitGameObject = m_entry.AttachBossEquipment(bossUnitGameObject);
			};
			
			bossPreview.Populate(bossUnitItem);
		}
	}
	
	private void PopulateSquadPanel()
	{
		squadPanel.SetActive(true);
		squadLayout.Populate();
	}

	private void PopulateProgressPanel()
	{
		progressPanel.SetActive(true);

		ProgressBarBehaviour.TextFormatDelegate textFormatter = (pb) =>
		{
			// Progress values are on a 0–100 scale, and the % format multiplies by 100 again, so
			// 45.67 becomes 0.4567 and then "45.67%".
			string totalProgressPercent = (pb.currentValue / 100f).ToString("0.##%", CultureInfo.InvariantCulture);
			string progressAdded = (m_entry.progressToAdd / 100f).ToString("0.##%", CultureInfo.InvariantCulture);
			Dictionary<string, string> parameters = new Dictionary<string, string>() { {"percent", totalProgressPercent }, {"progress", progressAdded} };
			return LocalizationHelper.Instance.GetText("GuildBossCompleteDialog_Progress", parameters);
		};

		progressBar.textFormatter = textFormatter;
		progressBar.maxValue = 100f;
		// currentValue holds the progress left plus what this battle added, and tweenValue holds
		// the progress left alone; for example, 60 left with 15 added gives 75 and 60.
		progressBar.currentValue = m_entry.GetLevelProgressLeft() + m_entry.progressToAdd;
		progressBar.tweenValue = m_entry.GetLevelProgressLeft();
	}
	
	private void PopulateDamagePanel()
	{
		damagePanel.SetActive(true);
		// Old rows are destroyed first so that repeated population does not stack duplicate rows.
		GameObjectUtil.DestroyChildren(damageGrid.gameObject);

		damageText.text = LocalizationHelper.Instance.GetText("GuildBossCompleteDialog_Leaderboard");

		Dictionary<string, float> memberProgress = m_entry.memberProgress;

		if (memberProgress != null)
		{
			float highestDamage = 0;
			bool highestDamageSet = false;
			
			// Sort memberDamage dictionary by highest to lowest damage value
			IEnumerable<KeyValuePair<string, float>> memberDamageBy =
				from entry in memberProgress orderby entry.Value descending select entry;
			
			// Because the sequence is descending, the first value seen is the maximum, and every
			// row receives that same maximum along with its member's own value and battle count.
			foreach (KeyValuePair<string, float> userProgress in memberDamageBy)
			{
				// Store highest damage for the bar calculation
				if (highestDamageSet == false)
				{
					highestDamage = userProgress.Value;
					highestDamageSet = true;
				}
				
				GameObject squadMemberDamageGridItemGameObject = UIUtil.AddChild(damageGrid.gameObject, damageGridItemPrefab, false);
				GuildBossProgressGridItem damageGridItem = GameObjectUtil.GetComponent<GuildBossProgressGridItem>(squadMemberDamageGridItemGameObject, false);
				damageGridItem.Populate(userProgress.Key, userProgress.Value, highestDamage, m_entry.GetBattleCountByUser(userProgress.Key));
			}
		}
	}

	private void PopulateButtonPanel()
	{
		buttonPanel.SetActive(true);

		// Fight again is offered only after a loss and while daily battles remain; returning to
		// the city is always allowed.
		bool canFight = m_entry.victory == false && m_entry.GetDailyBattlesLeft() > 0;
		fightAgainButton.interactable = canFight;
		backToCityButton.interactable = true;
	}

	private void PlayBossAnimation()
	{
		// A win plays the boss's Death clip; any other result plays Summon01.
		if (m_entry.victory == true)
		{
			bossPreview.PlayAnimation("Death");
		}
		else
		{
			bossPreview.PlayAnimation("Summon01");
		}
	}

	public void OnFightAgainClick()
	{
		// Starts a new battle that reuses the same level entry.
		MonoBehaviourSingleton<AssaultTransitionManager>.instance.StartGuildBossBattle(m_entry);
	}

	public void OnBackToCityClick()
	{
		// The menu dialog action is queued before the city level load starts.
		IdleAction action = new DisplayGuildBossMenuDialogIdleAction();
		MonoBehaviourSingleton<IdleActionManager>.instance.QueueAction(action);
		
		MonoBehaviourSingleton<UltraLoadManager>.instance.StartIndeterminate("user_city");
		UltraLoadManager.LoadLevel("user_city");
	}
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Data.Config;
using Jallatro.Data.Entry;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// Class <c>QuestDialog</c> is a UI Dialog class that displays a single category of Quests.
/// </summary>
public class QuestDialog : BaseDialog
{
	/// <summary> Reference to the trial panel component </summary>
	public TrialPanel trialPanel;

	/// <summary> Reference to the status panel component </summary>
	public GameObject statusPanel;
	/// <summary> Reference to the status text component </summary>
	public Text statusText;

	/// <summary> Reference to the item grid component </summary>
	public GridLayoutGroup itemsGrid;
	/// <summary> Reference to the item prefab GameObject instance </summary>
	public GameObject itemPrefab;

	/// <summary> Name of the quest category </summary>
	private string m_category = "Dailies";

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake ();

		MonoBehaviourSingleton<QuestManager>.instance.activeQuestDialog = this;

		StartCoroutine (RefreshEverySecond ());
	}

	/// <summary>
	/// Close this dialog instance.
	/// </summary>
	public override void Close()
	{
		StopCoroutine (RefreshEverySecond());

		MonoBehaviourSingleton<QuestManager>.instance.activeQuestDialog = null;

		base.Close();
	}

	/// <summary>
	/// Refresh the quest dialog status text every second.
	/// </summary>
	private IEnumerator RefreshEverySecond()
	{
		while (true)
		{
			yield return new WaitForSeconds (1);

			// Update the status text once manager has been initialized.
			if (MonoBehaviourSingleton<QuestManager>.instance.initialized)
			{
				RefreshStatusText ();
			}
		}
	}

	/// <summary>
	/// Refresh this dialog UI components.
	/// </summary>
	public void Refresh(bool refreshDialogOnBack = false)
	{
		m_refreshDialogOnBack = refreshDialogOnBack;

		// If we are not initialized... return.
		if (!MonoBehaviourSingleton<QuestManager>.instance.initialized)
		{
			DisableAllSelectableComponents (false, true);
			return;
		}

		RefreshTrialPanel ();
		RefreshStatusText ();
		RefreshGrid ();
	}

	/// <summary>
	/// Refresh the text display in the status panel.
	/// </summary>
	private void RefreshStatusText()
	{
		// Create a string to store the status text
		string statusString = string.Empty;

		// If this category has been disabled...
		if (MonoBehaviourSingleton<QuestManager>.instance.IsQuestCategoryDisabled(m_category))
		{
			// Set that categories lock text
			statusString = LocalizationHelper.Instance.GetText ("DialogLabel_QuestCategoryDisabled");
		}
		// If this category is non-standard...
		else if (m_category == "Dailies" || m_category == "Research" || m_category == "VIP")
		{
			// Grab the expire date...
			int expires = MonoBehaviourSingleton<QuestManager>.instance.dailyQuestsExpireTS;

			if (expires > 0)
			{
				// Grab the time left to completion... 
				int timeLeft = expires - TimeHelper.instance.serverTime;

				// Format the time display...
				string timeLeftFormatted = Jallatro.Utils.TimeUtil.FormatTimeRemaining(timeLeft, 2);

				// Set that category time left text...
				statusString = LocalizationHelper.Instance.GetText("DialogLabel_QuestDailiesTimer", new Dictionary<string, string>(){{"timeLeft", timeLeftFormatted}});
			}
		}
		else
		{
			// Grab the number of quests with this category...
			int numQuests = 0;

			// Grab a list of quests that match this category...
			List<QuestEntry> quests = MonoBehaviourSingleton<QuestManager>.instance.GetActiveQuestsByCategory(m_category);

			// Set the number of quests to the number of items in the list...
			if (quests != null)
			{
				numQuests = quests.Count;
			}

			// If this is a mission category...
			if (m_category == "Missions")
			{
				if (numQuests > 0)
				{
					statusString = LocalizationHelper.Instance.GetText ("DialogLabel_QuestHaveActiveMissions");
				}
				else
				{
					statusString = LocalizationHelper.Instance.GetText ("DialogLabel_QuestNoActiveMissions");
				}
			}
			// Otherwise if this is a trial category...
			else
			{
				// Grab the appropriate trial config object...
				TrialConfig trial = TrialHelper.instance.GetTrialByName (m_category);

				if (trial != null)
				{
					// If we have a trial prerequisite that ends...
					if (trial.prereqs != null && PrerequisiteHelper.instance.HasPrerequisite (trial.prereqs, "end"))
					{
						// Grab the time when the trial ends...
						int timeLeft = PrerequisiteHelper.instance.GetEndPrerequisiteTimeLeft (trial.prereqs);

						// If the time exists...
						if (timeLeft > 0)
						{
							// Format the time display...
							string timeLeftFormatted = Jallatro.Utils.TimeUtil.FormatTimeRemaining(timeLeft, 2);

							// Set that category time left text...
							statusString = LocalizationHelper.Instance.GetText("DialogLabel_QuestTrialTimed", new Dictionary<string, string>(){{"timeLeft", timeLeftFormatted}});
						}
					}
					// Otherwise, if all the quests have been claimed...
					else if (TrialHelper.instance.GetNumberOfQuestsClaimed (trial.name) >= TrialHelper.instance.GetNumberOfQuestsAvailable (trial.name))
					{
						statusString = LocalizationHelper.Instance.GetText ("DialogLabel_QuestTrialCollect");
					}
					// Otherwise, show the default message...
					else
					{
						statusString = LocalizationHelper.Instance.GetText ("DialogLabel_QuestTrial");
					}
				}
			}
		}

		// If we have the status text component available
		if (statusText != null)
		{
			// Set the status text to the appropriate display text...
			statusText.text = statusString;
		}

		// If we have the status panel component available
		if (statusPanel != null)
		{
			// Display only if there is text...
			statusPanel.SetActive(!string.IsNullOrEmpty(statusString));
		}
	}

	/// <summary>
	/// Refresh the trial panel UI components.
	/// </summary>
	private void RefreshTrialPanel()
	{
		if (trialPanel)
		{
			TrialConfig trial = TrialHelper.instance.GetTrialByName (m_category);

			if (trial != null)
			{
				trialPanel.Populate (trial);
				trialPanel.gameObject.SetActive (true);
			}
			else
			{
				trialPanel.gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Refresh the grid of quest reward GameObjects by destroying all child GameObjects and recreating new prefab clones.
	/// </summary>
	private void RefreshGrid()
	{
		// Check that we have a Grid reference available.
		if (itemsGrid != null)
		{
			GameObjectUtil.DestroyChildren (itemsGrid.gameObject);

			// Make sure we have a reference to the grid item...
			if (itemPrefab != null)
			{
				List<QuestEntry> quests = MonoBehaviourSingleton<QuestManager>.instance.GetActiveQuestsByCategory(m_category);

				// If we have active quests...
				if (quests != null && quests.Count > 0)
				{
					List<QuestEntry> claimableQuests = new List<QuestEntry>();
					List<QuestEntry> results = new List<QuestEntry>();

					// Populate lists of claimable and other Quests...
					foreach (QuestEntry quest in quests)
					{
						bool isClaimable = quest.IsClaimable();
						if (isClaimable)
						{
							claimableQuests.Add(quest);
						}
						else
						{
							results.Add(quest);
						}
					}

					// Sorts the other Quests by priority...
					results.Sort(delegate(QuestEntry x, QuestEntry y) {
						return y.recommendedPriority - x.recommendedPriority;
					});

					// Store the most recommended quest...
					QuestEntry recommendedQuest = null;
					if(results.Count > 0)
                    {
						recommendedQuest = results[0];
                    }

					// Add to the collection the remaining ordered quests
					claimableQuests.AddRange(results);

					// Create each quest grid item as a clone of an item prefab...
					foreach (QuestEntry quest in claimableQuests)
					{
						// Add a child to the grid layout...
						GameObject child = UIUtil.AddChild (itemsGrid.gameObject, itemPrefab);
						child.name = "QuestGridItem_" + quest.name;

						QuestGridItem panel = GameObjectUtil.GetComponent<QuestGridItem> (child);
						if (panel != null)
						{
							bool isMostRecommended = (quest == recommendedQuest);
							panel.Populate (quest, isMostRecommended);
						}
					}

					UIUtil.FitGridToContents (itemsGrid, claimableQuests.Count);
				}
			}
		}
	}

	/// <summary>
	/// Populate this instance.
	/// </summary>
	public void Populate(string category)
	{
		// Store the category as chosen by the user...
		m_category = category;

		// Get the category replate text for this dialogs title.
		string titleText = LocalizationHelper.Instance.GetText ("DialogTitle_QuestDialog_" + category);

		// Set the title text for the dialog
		SetTitleText (titleText);

		// Start by refreshing Kongregate quest...
		UserManager.instance.CheckForKongregateQuest ();

		// Call the refresh function...
		Refresh ();
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jallatro.Data.Transactions;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Entry;
using Jallatro.Helpers;
using Jallatro.Utils;
using Parse;
using Newtonsoft.Json;

// Manages quests.
public class QuestManager : MonoBehaviourSingleton<QuestManager> {
	public QuestDialog activeQuestDialog;
	private RevealFlowStartDialog m_revealFlowDialog;

	// Properties.
	public bool initialized { get; private set; }
	public List<QuestEntry> activeQuests { get; private set; }
	public List<string> claimedQuests { get; private set; }
	public List<string> disabledCategories { get; private set; }
	public QuestEntry pendingClaim { get; private set; }
	public int dailyQuestsExpireTS { get; private set; }

	// Gets the quest configuration.
	public QuestConfig GetQuestConfig() {
		return GameConfigManager.instance.GetGameConfig<QuestConfig>("config", "quest");
	}

	// Gets the quest item configurations.
	public List<QuestItemConfig> GetQuestItemConfigs() {
		return GameConfigManager.instance.GetGameConfig<List<QuestItemConfig>>("config", "quest_items");
	}

	// Called when the object is instantiated.
    void Awake() {
		// Make this thing immortal.
		DontDestroyOnLoad(this.gameObject);
    }

	// Called every frame.
	void Update() {
		// Check to see we've been initialized.
		if (initialized == false) {
			return;
		}

		// See if we should expire daily quests.
		if (dailyQuestsExpireTS > 0 && TimeHelper.instance.serverTime > dailyQuestsExpireTS) {
			// Reset daily quests and setup new ones.
			ResetAllDailyQuests();

			// Refresh daily quests expiration time.
			RefreshDailyQuestsExpireTS();
		}
	}

	// Initializes.
	public void Initialize() {
		_debug("initializing QuestManager...");

		// Reset.
		Reset();

		// Get data.
		GetQuestData();
	}

	// Resets.
	private void Reset() {
		_debug("resetting QuestManager...");
		initialized = false;
		activeQuests = null;
		claimedQuests = null;
		disabledCategories = null;
		pendingClaim = null;
		dailyQuestsExpireTS = 0;
	}

	// Gets quest data.
	private void GetQuestData() {
		_debug("requesting quest data...");

		// Setup transaction.
		Transaction t = new Transaction("GetQuestData", GetQuestDataResult);
		t.ignoreQueue = true;
		TransactionManager.instance.AddTransaction(t);
	}
	
	// Gets quest data result.
	private void GetQuestDataResult(TransactionResult result) {
		if (!result.success) {
			_warn("GetQuestDataResult - error getting quest data, " + result.errorMessage);
			return;
		}

		var transactionData = result.data as Dictionary<string, object>;
		if (transactionData == null) {
			_warn("GetQuestDataResult - transaction data is empty or malformed, " + JsonConvert.SerializeObject(result.data));
			return;
		}

		// Get active user quests.
		Dictionary<string, UserQuestModel> activeUserQuestModels = new Dictionary<string, UserQuestModel>();
		if (transactionData.ContainsKey("activeUserQuests")) {
			var aq = transactionData["activeUserQuests"] as List<object>;
			if (aq != null) {
				foreach (ParseObject a in aq) {
					UserQuestModel model = new UserQuestModel(a);
					if (!activeUserQuestModels.ContainsKey(model.name)) {
						activeUserQuestModels.Add(model.name, model);
					}
					else {
						Debug.LogError("User has multiple quests: " + model.name); // unexpected
					}
				}
			}
		}
		else {
			_warn("GetQuestDataResult - unable to get active user quests.");
			return;
		}

		// Get claimed user quests.
		List<string> claimedUserQuestNames = new List<string>();
		if (transactionData.ContainsKey("claimedUserQuests")) {
			var cq = transactionData["claimedUserQuests"] as List<object>;
			if (cq != null) {
				foreach (string name in cq) {
					claimedUserQuestNames.Add(name);
				}
			}
		}
		else {
			_warn("GetQuestDataResult - unable to get claimed user quests.");
			return;
		}

		// Get disabled categories.
		disabledCategories = new List<string>(); // empty by default
		if (transactionData.ContainsKey("disabledQuestCategories")) {
			var dc = transactionData["disabledQuestCategories"] as List<object>;
			if (dc != null) {
				foreach (string category in dc) {
					disabledCategories.Add(category);
				}
			}
		}
		else {
			_warn("GetQuestDataResult - unable to get disabled quest categories.");
			return;
		}

		// Start the processing.
		StartCoroutine(ProcessQuestDataCoroutine(activeUserQuestModels, claimedUserQuestNames));
	}

	// Process the quest data.
	// Wait for bonuses to populate first because the quest data affects the bonuses.
	private IEnumerator ProcessQuestDataCoroutine(Dictionary<string, UserQuestModel> activeUserQuests, List<string> claimedUserQuests) {
		while (!BonusHelper.instance.AreRequiredManagersInitialized()) {
			yield return new WaitForSeconds(0.1f);
		}
		
		// Reset vars.
		claimedQuests = new List<string>();
		activeQuests = new List<QuestEntry>();

		// Process the user quests and build quest entries.
		PopulateUserQuests(activeUserQuests, claimedUserQuests);

		// Set initial vars.
		RefreshDailyQuestsExpireTS();

		// Flag as initialized (early for setting objectives).
		initialized = true;
		_debug("QuestManager initialized.");

		// Add map objectives for quests that may have been cached from accessing the quests menu before init.
		ObjectiveHelper.instance.ApplyCachedQuestObjectives();

		// Refresh the dialog if active.
		if (activeQuestDialog != null) {
			activeQuestDialog.ReenableSelectableComponents();
			activeQuestDialog.Refresh(true);
		}
	}

	// Populates the user quests/trials/event quests.
	// These are the quests that are assigned to the user.
	private void PopulateUserQuests(Dictionary<string, UserQuestModel> activeUserQuests, List<string> claimedUserQuests) {
		// Set claimed user quests.
		claimedQuests.AddRange(claimedUserQuests);

		// Only get active quests that aren't already claimed.
		List<QuestItemConfig> questConfigs = GetQuestItemConfigs();
		foreach (QuestItemConfig questConfig in questConfigs) {
			// Skip any already completed quests.
			if (claimedQuests.Contains(questConfig.name)) {
				continue;
			}

			// Skip any questions in disabled quest categories.
			if (IsQuestCategoryDisabled(questConfig.category)) {
				continue;
			}

			// Skip any quests not meeting prereqs.
			if (!PrerequisiteHelper.instance.CheckPrerequisites(questConfig.prereqs)) {
				continue;
			}

			// Get the user quest model (by the quest item config name).
			UserQuestModel userQuestModel = null;
			if (activeUserQuests.ContainsKey(questConfig.name)) {
				userQuestModel = activeUserQuests[questConfig.name] as UserQuestModel;
			}

			// Setup a quest entry with the config.
			QuestEntry questEntry = new QuestEntry(questConfig);

			// If we have a user model, use the model to populate the quest entry.
			if (userQuestModel != null) {
				questEntry.UpdateModel(userQuestModel);
			}
			else {
				// Disable all lifetime progress tracking quests, 
				// until the achievement manager has initialized first (see below).
				// We do this because the objective data for all inactive quests is 
				// calculated here in the QuestManager init method and then saved on the user quest model.
				if (ObjectiveUtil.GetObjectiveType(questConfig.objective) == "lifetime") {
					if (MonoBehaviourSingleton<AchievementManager>.instance.initialized == false) {
						continue;
					}
		 
					// Get progress using current achievement count.
					string statToTrack = ObjectiveUtil.GetObjectiveStat(questConfig.objective);
					int achievementsCount = MonoBehaviourSingleton<AchievementManager>.instance.GetAchievementCountByName(statToTrack);
					if (achievementsCount > 0) {
						questEntry.SetMaxProgress(achievementsCount);
					}
				}

				// Note: Trigger and Lifetime objectives are tracked as we complete actions.
			}

			// Add the quest entry to active quests.
			activeQuests.Add(questEntry);
		}
	}

	// Refreshes daily quest expire timestamp.
	private void RefreshDailyQuestsExpireTS() {
		// Get the midnight UTC server timestamp.
		QuestConfig questsConfig = GetQuestConfig();
		string userDailyResetTime = questsConfig.userDailyResetTime; // "00:00:00"
		if (string.IsNullOrEmpty(userDailyResetTime)) {
			_warn("RefreshDailyQuestsExpireTS - Invalid userDailyResetTime in quest config.");
			return;
		}
		dailyQuestsExpireTS = TimeHelper.instance.GetDailyExpirationTime(userDailyResetTime);
	}

	// Returns true if quests category is disabled for the user.
	public bool IsQuestCategoryDisabled(string category) {
		bool disabled = false;
		if (disabledCategories != null) {
			disabled = disabledCategories.Contains(category);
		}
		return disabled;
	}

	// Gets the quest config of a certain name.
	// Returns null if not found.
	public QuestItemConfig GetQuestItemConfigByName(string name) {
		QuestItemConfig questItemConfig = null;
		List<QuestItemConfig> questItemConfigs = GetQuestItemConfigs();
		if (questItemConfigs != null) {
			foreach(QuestItemConfig config in questItemConfigs) {
				if (config.name == name) {
					questItemConfig = config;
					break;
				}
			}
		}
		return questItemConfig;
	}

	// Gets quest configs by category in the order they appear.
	// Returns empty list if no quests found.
	public List<QuestItemConfig> GetQuestItemConfigsByCategory(string category) {
		List<QuestItemConfig> questConfigsInOrder = null;

		// Lookup cached.
		if (m_questItemConfigsByCategory.ContainsKey(category)) {
			questConfigsInOrder = m_questItemConfigsByCategory[category];
		}
		else {
			// Build list by category
			questConfigsInOrder = new List<QuestItemConfig>();
			List<QuestItemConfig> questItemConfigs = GetQuestItemConfigs();
			if (questItemConfigs != null) {
				foreach(QuestItemConfig config in questItemConfigs) {
					if (config.category == category) {
						questConfigsInOrder.Add(config);
					}
				}
			}

			// Cache list.
			m_questItemConfigsByCategory[category] = questConfigsInOrder;
		}

		return questConfigsInOrder;
	}
	// Cache to avoid creating many small lists each refresh.
	private Dictionary<string, List<QuestItemConfig>> m_questItemConfigsByCategory = new Dictionary<string, List<QuestItemConfig>>();

	// Gets the number of quest item configs by category.
	// All quests in category, not just active.
	// Returns 0 if not found.
	public int GetNumberOfQuestItemConfigsByCategory(string category) {
		int count = 0;
		List<QuestItemConfig> questConfigsInOrder = GetQuestItemConfigsByCategory(category);
		if (questConfigsInOrder != null) {
			count = questConfigsInOrder.Count;
		}
		return count;
	}

	// Gets list of active quests by category.
	public List<QuestEntry> GetActiveQuestsByCategory(string category) {
		List<QuestEntry> list = new List<QuestEntry>();
		if (activeQuests != null && !IsQuestCategoryDisabled(category)) {
			foreach (QuestEntry entry in activeQuests) {
				if (entry.category == category) {
					list.Add(entry);
				}
			}
		}
		return list;
	}

	// Gets the quest entry with the specified name.
	// Returns null if not found.
	public QuestEntry GetActiveQuestByName(string questName) {
		QuestEntry questEntry = null;
		if (activeQuests != null) {
			foreach (QuestEntry entry in activeQuests) {
				if (entry.name == questName) {
					questEntry = entry;
				}
			}
		}
		return questEntry;
	}

	// Gets global transaction payloads (for every active quest entry).
	public Dictionary<string, object> GetAllTransactionPayloads() {
		Dictionary<string, object> activeUserQuests = null;
		if (initialized && activeQuests != null) {
			foreach (QuestEntry entry in activeQuests) {
				Dictionary<string, object> quest = entry.GetTransactionPayload();
				if (quest != null) {
					if (activeUserQuests == null) {
						activeUserQuests = new Dictionary<string, object>();
					}
					activeUserQuests.Add(entry.name, quest);
				}
			}
		}
		return activeUserQuests;
	}

	// Resets all daily quests (both claimed and unclaimed).
	// Does not save to cloud.
	private void ResetAllDailyQuests() {
		if (initialized == false || claimedQuests == null || activeQuests == null) {
			return;
		}

		// Check claimed quest names for daily quests and remove them.
		List<QuestItemConfig> questItemConfigs = GetQuestItemConfigs();
		foreach (QuestItemConfig config in questItemConfigs) {
			if (config.category == "Dailies" &&
				claimedQuests.Contains(config.name)) {
				claimedQuests.Remove(config.name);
			}
		}

		// Remove any remaining daily quests from active quests.
		System.Predicate<QuestEntry> match = delegate(QuestEntry entry) { 
			return entry.category == "Dailies";
		};
		activeQuests.RemoveAll(match);
		_debug("Resetted all daily quests!");

		// Setup new quests.
		ActivateNewQuests();
	}

	// Activate any new quests for this user.
	public void ActivateNewQuests() {
		if (initialized == false || claimedQuests == null || activeQuests == null) {
			return;
		}

		// Add any active quests not currently in active quests.
		List<QuestItemConfig> questConfigs = GetQuestItemConfigs();
		bool displayDotFound = false;
		foreach (QuestItemConfig questConfig in questConfigs) {
			// Skip any already completed quests.
			if (claimedQuests.Contains(questConfig.name)) {
				continue;
			}

			// Skip any questions in disabled quest categories.
			if (IsQuestCategoryDisabled(questConfig.category)) {
				continue;
			}

			// Skip any quests already active.
			if (GetActiveQuestByName(questConfig.name) != null) {
				continue;
			}

			// Skip any quests not meeting prereqs.
			if (!PrerequisiteHelper.instance.CheckPrerequisites(questConfig.prereqs)) {
				continue;
			}

			// Get initial progress.
			int initialProgress = 0;
			if (ObjectiveUtil.GetObjectiveType(questConfig.objective) == "trigger") {
				// Get using total trigger counts tracked through objectives.
				initialProgress = ObjectiveHelper.instance.GetInitialObjectiveProgress(questConfig.objective);
			}
			else if (ObjectiveUtil.GetObjectiveType(questConfig.objective) == "lifetime") {
				// Get using total lifetime works.
				if (MonoBehaviourSingleton<AchievementManager>.instance.initialized == false) {
					continue;
				}
		 
				// Get progress using current achievement count.
				string statToTrack = ObjectiveUtil.GetObjectiveStat(questConfig.objective);
				int achievementsCount = MonoBehaviourSingleton<AchievementManager>.instance.GetAchievementCountByName(statToTrack);
				initialProgress = achievementsCount;
			}

			// Setup a quest entry with the config.
			QuestEntry questEntry = new QuestEntry(questConfig);
			if (initialProgress > 0) {
				questEntry.SetProgress(initialProgress);
			}
			activeQuests.Add(questEntry);
			displayDotFound = true;
			_debug("activated new quest, " + questEntry.name);
		}

		// Refresh new quest notification dot.
		UserCitySceneController userCitySceneController = GameHelper.GetGameManagerComponent<UserCitySceneController>();
		bool isInGame = (userCitySceneController != null);
		if (isInGame) {
			userCitySceneController.RefreshNotificationDots();
		}

		if (displayDotFound && activeQuestDialog != null) {
			activeQuestDialog.Refresh(true);
		}
	}

	// Returns true if any quests are claimable.
	public bool HasAnyClaimableQuests() {
		bool claimable = 
			HasClaimableQuestInCategory("Dailies") ||
			HasClaimableQuestInCategory("Missions");

		if (!claimable) {
			// Trials
			List<TrialConfig> trialConfigs = TrialHelper.instance.GetActiveTrials();
			if (trialConfigs != null) {
				foreach (TrialConfig trialConfig in trialConfigs) {
					if (HasClaimableQuestInCategory(trialConfig.name)) {
						claimable = true;
						break;
					}
				}
			}
		}

		if (!claimable) {
			// Active User Events
			List<UserEventScheduleConfig> activeUserEvents = UserEventHelper.instance.GetActiveScheduleConfigs();
			if (activeUserEvents != null) {
				foreach (UserEventScheduleConfig userEvent in activeUserEvents) {
					if (HasClaimableQuestInCategory(userEvent.templateName)) {
						claimable = true;
						break;
					}
				}
			}
		}

		// VIP
		if (!claimable) {
			claimable = VIPHelper.instance.IsQuestsPrerequisiteBonusActive() && 
						MonoBehaviourSingleton<QuestManager>.instance.HasClaimableQuestInCategory("VIP");
		}

		return claimable;
	}

	// Returns true if the active quest in the given quest category is claimable.
	public bool HasClaimableQuestInCategory(string questCategory) {
		if (activeQuests != null && !IsQuestCategoryDisabled(questCategory)) {
			foreach (QuestEntry entry in activeQuests) {
				bool claimable = entry.IsClaimable();
				if (entry.category == questCategory && claimable) {
					return true;
				}
			}
		}
		return false;
	}

	// Gets the number of quests active and unlocked in a category.
	public int GetNumberOfActiveQuests(string questCategory) {
		int number = 0;
		if (activeQuests != null && !IsQuestCategoryDisabled(questCategory)) {
			foreach (QuestEntry entry in activeQuests) {
				if (entry.category != questCategory) {
					continue;
				}
				bool complete = entry.IsClaimable();
				if (!complete) {
					number++;
				}
			}
		}
		return number;
	}

	// Returns true if the quest has been claimed.
	public bool IsQuestClaimable(string questName) {
		bool isClaimable = false;
		if (claimedQuests != null) {
			isClaimable = claimedQuests.Contains(questName);
		}
		return isClaimable;
	}

	// Returns true if the quest has been completed and claimed.
	public bool IsQuestClaimed(string questName) {
		bool isComplete = false;
		if (claimedQuests != null) {
			isComplete = claimedQuests.Contains(questName);
		}
		return isComplete;
	}

	// Claims the rewards for completing a quest.
	public void ClaimQuest(string questName) {
		if (pendingClaim != null) {
			_warn("ClaimQuest - unable to claim quest, another quest claim is pending, " + pendingClaim.name + ".");
			return;
		}

		// Get the quest entry.
		QuestEntry questEntry = GetActiveQuestByName(questName);
		if (questEntry == null) {
			_warn("ClaimQuest - unable to claim quest, active quest entry not found.");
			return;
		}
		if (!questEntry.IsClaimable()) {
			_warn("ClaimQuest - unable to claim quest, quest is not claimable.");
			return;
		}

		// Setup a reveal flow dialog if there is anything special to show.
		// Check for item packs and character items.
		bool hasItemPack = RewardHelper.instance.HasItemPackReward(questEntry.rewards);
		bool hasItems = RewardHelper.instance.HasItemsReward(questEntry.rewards);
		if (hasItemPack || hasItems) {
			pendingClaim = questEntry;
			m_revealFlowDialog = DialogManager.instance.StackDialog<RevealFlowStartDialog>(true);
			m_revealFlowDialog.RegisterTracking("Quest Reward", questName);

			// Disable all actions while we're processing the claim.
			if (activeQuestDialog != null) {
				activeQuestDialog.DisableAllSelectableComponents(true);
			}
		}

		// Track.
		AnalyticsHelper.TrackEconomyEventStart("Quest Reward", "Quest Dialog", "Complete " + questName, null, string.Empty);

		// Apply rewards without setting claim refresh, as claim refreshes are a bit more verbose with screen flash and particle emissions.
		RewardHelper.instance.ApplyRewards(questEntry.rewards, false, true);

		// Increment objectives.
		// Handle special common quest objective triggers.
		if (questEntry.category == "Dailies") {
			ObjectiveHelper.instance.IncrementTriggerObjectives("CompleteDailyQuests", 1);

			if (GetNumberOfActiveQuests("Dailies") <= 1) {
				ObjectiveHelper.instance.IncrementTriggerObjectives("CompleteAllDailyQuests", 1);
			}
		}
		if (!string.IsNullOrEmpty(questEntry.onClaimIncrementTrigger)) {
			ObjectiveHelper.instance.IncrementTriggerObjectives(questEntry.onClaimIncrementTrigger, 1);
		}

		// Setup transaction data.
		Dictionary<string, object> parameters = new Dictionary<string, object>() { 
			{ "questName", questEntry.name }
		};
		Transaction t = new Transaction("ClaimUserQuest", parameters, ClaimQuestResult);
		t.gateLatestContent = true;
		t.forceRestartOnUpdate = true;
		t.metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess; // call result function when the server is done validating in case there is a force up
		TransactionManager.instance.AddTransaction(t);
		_debug("claiming quest " + questName);

		// Move quest to claimed list for now and refresh display.
		activeQuests.Remove(questEntry);
		claimedQuests.Add(questEntry.name);
		if (activeQuestDialog) {
			activeQuestDialog.Refresh(true);
		}
	}
	
	// Processes the claim method result.
	public void ClaimQuestResult(TransactionResult result) {
		// Get payload.
		var transactionData = result.data as Dictionary<string, object>;
		if (transactionData == null) {
			_warn("ClaimQuestResult - claim quest did not return valid data.");
			ReleasePendingClaim();
			return;
		}

		// Get the quest name.
		string questName;
		if (transactionData.ContainsKey("questName") && transactionData["questName"] is string) {
			questName = transactionData["questName"] as string;
		}
		else {
			_warn("ClaimQuestResult - claim quest did not contain a valid quest name.");
			ReleasePendingClaim();
			return;
		}

		if (pendingClaim != null && pendingClaim.name == questName) {
			// Process item granting for the reveal flow showings first (in case we want it).
			List<LootModel> lootList = LootHelper.instance.ProcessParseLootItems(transactionData["items"] as List<object>);

			// Check if we're showing any items.
			if (lootList.Count > 0 && m_revealFlowDialog != null) {
				m_revealFlowDialog.Populate(lootList);
			}

			ReleasePendingClaim();
		}
	}

	// Releases the pending claim and enables all actions again.
	private void ReleasePendingClaim() {
		if (pendingClaim == null) {
			return;
		}
		if (activeQuestDialog != null) {
			activeQuestDialog.ReenableSelectableComponents();
		}
		pendingClaim = null;
		m_revealFlowDialog = null;
	}

	// Gets the number of quests claimed by category.
	public int GetNumberOfQuestsClaimedByCategory(string category) {
		int count = 0;
		List<QuestItemConfig> configs = GetQuestItemConfigsByCategory(category);
		if (configs != null) { 
			foreach (QuestItemConfig qic in configs) {
				if (IsQuestClaimed(qic.name)) {
					count++;
				}
			}
		}
		return count;
	}

	// Display the main dialog for quests.
	public void DisplayQuestMenuDialog() {
		GenericListDialog existingDialog = DialogManager.instance.currentDialog as GenericListDialog;
		if (existingDialog == null || existingDialog.type != GenericListDialog.GenericListDialogType.Quests) {
			GenericListDialog gld = DialogManager.instance.DisplayDialog<GenericListDialog>();
			if (gld) {
				gld.type = GenericListDialog.GenericListDialogType.Quests;
				gld.SetTitleText(LocalizationHelper.Instance.GetText("DialogTitle_QuestDialog"));

				// Add tutorial first if it exists.
				TrialConfig tutorialConfig = TrialHelper.instance.GetTrialByName("trial_tutorial", true);
				if (tutorialConfig != null) {
					gld.AddItem(
						tutorialConfig.name,
						tutorialConfig.menuIconPath,
						() => { DisplayQuestDialog(tutorialConfig.name); },
						true,
						() => { return QuestManager.instance.HasClaimableQuestInCategory(tutorialConfig.name); },
						null, // anchor
						null, // sortIndex
						false // showPulsingAnimation
					);
				}

				// Add dailies.
                gld.AddItem(
					"QuestsItemDailies",
					"UI/Reveal/cardback_rare",
					() => { DisplayQuestDialog("Dailies"); },
					false,
					() => { return QuestManager.instance.HasClaimableQuestInCategory("Dailies"); },
					null, // anchor
					null, // sortIndex
					false // showPulsingAnimation
				);

				// Add missions.
                gld.AddItem(
					"QuestsItemMissions",
					"UI/Reveal/cardback_legendary",
					() => { DisplayQuestDialog("Missions"); },
					false,
					() => { return QuestManager.instance.HasClaimableQuestInCategory("Missions"); },
					null, // anchor
					null, // sortIndex
					false // showPulsingAnimation
				);

				// Add research (primarily on for the tutorial, hide once done).
				if (BuildingResearchHelper.instance.IsEnabled()) {
					gld.AddItem(
						"QuestsItemResearch",
						"Resource/intro/ResearchIcon",
						() => { DisplayQuestDialog("Research"); },
						true,
						() => { return QuestManager.instance.HasClaimableQuestInCategory("Research"); },
						null, // anchor
						null, // sortIndex
						false // showPulsingAnimation
					);
				}

				// Add VIP quests
				if (VIPHelper.instance.IsEnabled()) {
					gld.AddItem(
						"QuestsItemVIP",
						"UI/Icons/buttons/VIPIcon",
						() => { 
							if (VIPHelper.instance.IsQuestsPrerequisiteBonusActive()) {
								DisplayQuestDialog("VIP"); 
							}
							else {
								// Ask if the user wants to upgrade to access these quests.
		        				DialogHelper.DisplayConfirm(
									LocalizationHelper.Instance.GetPrefixedText("VIPQuestsInactive", "ConfirmTitle_"), 
									LocalizationHelper.Instance.GetPrefixedText("VIPQuestsInactive", "ConfirmMessage_"), 
		            				() => {
				    					VIPDialog vipDialog = DialogManager.instance.StackDialog<VIPDialog>(true);
				    					if (vipDialog) {
				    						vipDialog.Populate("city");
				    					}
		            				},
		            				null, null, null, 
									"Accept", 
									"Cancel");
							}
						},
						true,
						() => { return QuestManager.instance.HasClaimableQuestInCategory("VIP"); },
						null, // anchor
						null, // sortIndex
						false // showPulsingAnimation
					);
				}

				// Add remaining trial quests.
				List<TrialConfig> trialConfigs = TrialHelper.instance.GetActiveTrials();
				if (trialConfigs != null) {
					foreach (TrialConfig trialConfig in trialConfigs) {
						if (trialConfig.name == "trial_tutorial") {
							continue; // tutorial was handled above
						}
						AddTrialMenuItem(gld, trialConfig);
					}
				}

				// Add user events.
				List<UserEventScheduleConfig> activeUserEvents = UserEventHelper.instance.GetActiveScheduleConfigs();
				if (activeUserEvents != null) {
					foreach (UserEventScheduleConfig scheduleConfig in activeUserEvents) {
						AddUserEventMenuItem(gld, scheduleConfig);
					}
				}
			}
		}
	}

	// Adds a trial configuration as a quest menu item.
	private void AddTrialMenuItem(GenericListDialog genericListDialog, TrialConfig trialConfig) {
		genericListDialog.AddItem(
			trialConfig.name,
			trialConfig.menuIconPath,
			() => { DisplayQuestDialog(trialConfig.name); },
			true,
			() => { return QuestManager.instance.HasClaimableQuestInCategory(trialConfig.name); },
			null, // anchor
			null, // sortOrder
			false // showPulsingAnimation
		);
	}

	// Adds a user event configuration as a quest menu item.
	private void AddUserEventMenuItem(GenericListDialog genericListDialog, UserEventScheduleConfig scheduleConfig) {
		// Get the event template config if available.
		UserEventTemplateConfig templateConfig = UserEventHelper.instance.GetTemplateConfig(scheduleConfig.templateName);
		if (templateConfig != null) {
			genericListDialog.AddItem(
				templateConfig.name,
				templateConfig.hudIconPath,					
				delegate {
					// Query status when pressed.
					if (scheduleConfig != null) {
						UserEventHelper.instance.DisplayMenuDialog(scheduleConfig); // performs analytics tracking
						AnalyticsHelper.TrackNavAction("quest_dialog", "user_event_button", scheduleConfig.name, "tap"); // perform tracking for nav analytics
					}
				},
				false,
				() => { return QuestManager.instance.HasClaimableQuestInCategory(scheduleConfig.templateName); },
				null, // anchor
				null, // sortIndex
				false // showPulsingAnimation
			);
		}
	}

	// Displays the quest dialog.
	public void DisplayQuestDialog(string category) {
		QuestDialog questDialog = DialogManager.instance.StackDialog<QuestDialog>(true);
		if (questDialog) {
			questDialog.Populate(category);
		}
	}

	// Debug log.
	private void _debug(string message) {
	}
	
	// Warning log.
	private void _warn(string message) {
		Debug.LogWarning("QuestManager WARN: " + message);
	}


}

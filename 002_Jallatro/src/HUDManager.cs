/*
 * Keeps the game's heads-up display in step with the active scene and the player's state. Awake
 * registers each assigned resource meter under its resource name, and RefreshResources and
 * RefreshResource later fill those meters from ResourceHelper. Start shows or hides whole panels
 * depending on which scene controller is running, then launches coroutines that poll the other
 * managers until each one is initialized and can refresh its feature buttons. Update waits for
 * grid setup and a non-empty swap hero list, then builds the four hero swap buttons once. The
 * navigation handlers open list dialogs, the accept and cancel buttons share one stored callback,
 * and the context menu slides between two positions worked out from its parent's size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// Reached through the static instance property. Every public field is set in the inspector, and
/// most methods test it for null before use, so a scene may leave panels or buttons unassigned and
/// still run.
/// </summary>
public class HUDManager : MonoBehaviour
{
	/// <summary>
	/// The accept button calls this with true and the cancel button calls it with false. One stored
	/// delegate serves both buttons.
	/// </summary>
	public delegate void AcceptOrCancelDelegate(bool accepted);

	public GameObject CommonHUDPanel;
	public GameObject BattleHUDPanel;
	public GameObject BuildHUDPanel;
	public GameObject resourceBar;
	public ProgressBarBehaviour goldResourceMeter;
	public ProgressBarBehaviour woodResourceMeter;
	public ProgressBarBehaviour stoneResourceMeter;
	public ProgressBarBehaviour essenceResourceMeter;
	public ProgressBarBehaviour shardsResourceMeter;
	public ProgressBarBehaviour premiumResourceMeter;
	public Text usernameLabel;
	public XPBarBehaviour xpBar;
	public LevelEditorMenuBehaviour levelEditorMenu;
	public GameObject CancelButton;
	public GameObject AcceptButton;
	public HUDContextMenu contextMenu;
	public GameObject Navbar;
	public GameObject roadCounter;
	public Button guildButton;
	public Image guildLockIcon;
	public Button cityButton;
	public Button attackButton;
	public Button questsButton;
	public Button unitsButton;
	public Button equipmentButton;
	public Button shopButton;
	public Button socialButton;
	public Button settingsButton;
	public Button buildButton;
	public GridLayoutGroup defendersButtonsGrid;
	public GridLayoutGroup heroSwapButtonsGrid;
	public GameObject swapButtonPrefab;
	public TopBattleBarBehaviour topBattleBar;
	public FeatureButtonsPanel featureButtonsPanel;
	public TapTrackerBehaviour tapTracker;
	public TapAttackHintBehaviour tapAttackHint;

	/// <summary>
	/// Each Awake overwrites this. If more than one HUDManager is alive, the one awakened last is
	/// the one callers reach.
	/// </summary>
	private static HUDManager m_instance;
	/// <summary>
	/// Keys are the resource type strings that RefreshResource passes to ResourceHelper. Only
	/// meters assigned in the inspector are added, so a resource with no meter is skipped without
	/// error.
	/// </summary>
	private Dictionary<string, ProgressBarBehaviour> m_resourceMeters = new Dictionary<string, ProgressBarBehaviour>();
	/// <summary>
	/// Holds the four pooled buttons made by CreateHeroSwapButtons. It stays null until they exist,
	/// or while the grid is unassigned, and AddToHeroSwapButtons then does nothing.
	/// </summary>
	private List<GameObject> m_heroSwapButtons;
	/// <summary>
	/// Non-null only between ShowAcceptAndCancelButtons and HideAcceptAndCancelButtons. While it is
	/// null, both click handlers ignore clicks.
	/// </summary>
	private AcceptOrCancelDelegate m_acceptOrCancelCallback;
	/// <summary>
	/// Turns true only after the hero swap buttons are built, which stops Update from calling Init
	/// again.
	/// </summary>
	private bool m_initted;

	public static HUDManager instance
	{
		get
		{
			return m_instance;
		}
	}

	void Awake()
	{
		m_instance = this;

		// Each meter starts at 0 of 0 and gets the shared abbreviating formatter before any user
		// data arrives. The dictionary key must match the resource type name used by
		// ResourceHelper and the user's resource metadata.
		if (goldResourceMeter)
		{
			goldResourceMeter.currentValue = 0;
			goldResourceMeter.maxValue = 0;
			goldResourceMeter.textFormatter = GetResourceMeterText;
			m_resourceMeters.Add("Gold", goldResourceMeter);
		}

		if (woodResourceMeter)
		{
			woodResourceMeter.currentValue = 0;
			woodResourceMeter.maxValue = 0;
			woodResourceMeter.textFormatter = GetResourceMeterText;
			m_resourceMeters.Add("Wood", woodResourceMeter);
		}

		if (stoneResourceMeter)
		{
			stoneResourceMeter.currentValue = 0;
			stoneResourceMeter.maxValue = 0;
			stoneResourceMeter.textFormatter = GetResourceMeterText;
			m_resourceMeters.Add("Stone", stoneResourceMeter);
		}

		if (essenceResourceMeter)
		{
			essenceResourceMeter.currentValue = 0;
			essenceResourceMeter.maxValue = 0;
			essenceResourceMeter.textFormatter = GetResourceMeterText;
			m_resourceMeters.Add("Essence", essenceResourceMeter);
		}

		if (shardsResourceMeter)
		{
			shardsResourceMeter.currentValue = 0;
			shardsResourceMeter.maxValue = 0;
			shardsResourceMeter.textFormatter = GetResourceMeterText;
			m_resourceMeters.Add("Shards", shardsResourceMeter);
		}

		if (premiumResourceMeter)
		{
			premiumResourceMeter.currentValue = 0;
			premiumResourceMeter.maxValue = 0;
			premiumResourceMeter.textFormatter = GetResourceMeterText;
			m_resourceMeters.Add("Premium", premiumResourceMeter);
		}
	}

	void OnEnable()
	{
		// Subscribed only while enabled and removed in OnDisable, so a disabled HUD is not called
		// when the platform user changes.
		PlatformBindings.UserWillChange += HideBattleHudDuringXPromo;
	}

	void OnDisable()
	{
		PlatformBindings.UserWillChange -= HideBattleHudDuringXPromo;
	}

	void Update()
	{
		// Checked every frame until the grid system reports setup complete. Init can still defer
		// when no heroes are known, so this keeps retrying on later frames until m_initted is set.
		if (!m_initted && GridSystemManager.instance && GridSystemManager.instance.hasCompletedSetup)
		{
			Init();
		}
	}

	private void Init()
	{
		if (m_initted)
		{
			return;
		}

		// Init counts as done only when at least one swap hero exists. A missing or empty hero
		// list leaves m_initted false and the check runs again next frame.
		if (SwapHero.instance != null && SwapHero.instance.heroes != null && SwapHero.instance.heroes.Count > 0)
		{
			ResetHeroSwapButtons();
			m_initted = true;
		}
	}

	void Start()
	{
		// The layout depends on the type of the scene controller. The start-game scene hides the
		// common panel. The assault scene shows the battle panel and hides the build button,
		// navbar and resource bar. The user city scene shows the build panel.
		bool isStartGameSceneController = GameHelper.GetSceneController() is StartGameSceneController;

		if (CommonHUDPanel)
		{
			CommonHUDPanel.SetActive(!isStartGameSceneController);
		}

		// Clears any leftover callback and hides both buttons, so the scene starts with nothing
		// waiting for accept or cancel.
		HideAcceptAndCancelButtons();

		bool isAssaultSceneController = GameHelper.GetSceneController() is AssaultSceneController;

		if (BattleHUDPanel)
		{
			BattleHUDPanel.SetActive(isAssaultSceneController);

			if (topBattleBar != null && isAssaultSceneController)
			{
				// The top bar is populated now but kept hidden until ShowTopBattleBar is called.
				topBattleBar.Populate();
				HideTopBattleBar();
			}
		}

		if (buildButton)
		{
			buildButton.gameObject.SetActive(!isAssaultSceneController);
		}

		if (Navbar)
		{
			Navbar.SetActive(!isAssaultSceneController);
		}

		if (resourceBar)
		{
			resourceBar.SetActive(!isAssaultSceneController);
		}

		// Does nothing until UserManager is initialized. Until then the meters keep the 0 of 0
		// values set in Awake.
		RefreshResources();

		bool isUserCityController = GameHelper.GetSceneController() is UserCitySceneController;

		if (BuildHUDPanel)
		{
			BuildHUDPanel.SetActive(isUserCityController);
		}

		HideContextMenuDisplay();

		HideRoadCounter();

		bool isEditorMode = false;
		if (levelEditorMenu != null)
		{
			if (isEditorMode)
			{
				levelEditorMenu.Populate();
			}

			levelEditorMenu.gameObject.SetActive(isEditorMode);
		}

		// The username and XP bar are filled only if the user is already loaded when Start runs.
		// Start does not come back to fill them later.
		if (UserManager.instance.initialized)
		{
			SetUsername(UserManager.instance.currentUser.username);

			if (xpBar)
			{
				xpBar.Initialize(UserManager.instance.metadata);
				xpBar.gameObject.SetActive(!isEditorMode);
			}
		}

		if (guildButton)
		{
			// Shown only when the guild manager is initialized and not disabled. If that manager
			// is still loading at this point, the button stays hidden unless
			// SetSideElementsVisible(true) shows it later.
			guildButton.gameObject.SetActive(GuildManager.instance.initialized && !GuildManager.instance.disabled);
		}

		if (guildLockIcon)
		{
			// Visible while no guild building has been built. RefreshNotificationDotsAsync
			// destroys it once the user is a guild member or has built the building.
			guildLockIcon.gameObject.SetActive(!GuildHelper.instance.HasBuiltGuildBuilding());
		}

		// The K button counts as enabled unless local storage turned it off, and the remote config
		// flag EnableKButton must also be true. Only then is the API's native button rendering
		// switched off.
		bool kButtonEnabled = LocalStorage.Get(LocalStorageConstants.K_BUTTON_ENABLED, true) && !isEditorMode;
		if (kButtonEnabled && ConfigManager.GetInstance()["EnableKButton"].AsBool)
		{
			KongregateAPI api = KongregateAPI.GetAPI();
			if (api != null)
			{
				api.Mobile.ButtonSetNativeRendering(false);
			}
		}

		// Each coroutine waits on its own manager, so the feature button groups refresh in
		// whatever order those managers finish initializing.
		StartCoroutine(OnUserManagerInitialized());
		StartCoroutine(OnGachaBoxManagerInitialized());
		StartCoroutine(OnIAPManagerInitialized());
		StartCoroutine(OnQuestManagerInitialized());
		StartCoroutine(OnUserEventManagerInitialized());
		StartCoroutine(OnUserTournamentManagerInitialized());

		if (tapTracker != null)
		{
			// The tap tracker and attack hint start disabled. ActivateTapTracker and
			// ActivateTapAttackHint turn them on later.
			tapTracker.enabled = false;
		}

		if (tapAttackHint != null)
		{
			tapAttackHint.enabled = false;
		}
	}

	/// <summary>
	/// Polls every 0.1 seconds instead of every frame. If UserManager never initializes, the loop
	/// runs until this GameObject is deactivated or destroyed.
	/// </summary>
	IEnumerator OnUserManagerInitialized()
	{
		while (!UserManager.instance.initialized)
		{
			yield return new WaitForSeconds(0.1f);
		}

		if (featureButtonsPanel)
		{
			featureButtonsPanel.RefreshVIPButton();
		}
	}

	/// <summary>
	/// Same polling pattern, ending in a refresh of the gacha box buttons.
	/// </summary>
	IEnumerator OnGachaBoxManagerInitialized()
	{
		while (!GachaBoxManager.instance.initialized)
		{
			yield return new WaitForSeconds(0.1f);
		}

		if (featureButtonsPanel)
		{
			featureButtonsPanel.RefreshGachaBoxButtons();
		}
	}

	/// <summary>
	/// Same polling pattern, waiting on IAPManager before the cash bundle buttons are refreshed.
	/// </summary>
	IEnumerator OnIAPManagerInitialized()
	{
		while (!IAPManager.instance.initialized)
		{
			yield return new WaitForSeconds(0.1f);
		}

		if (featureButtonsPanel)
		{
			featureButtonsPanel.RefreshCashBundleButtons();
		}
	}

	/// <summary>
	/// Same polling pattern, waiting on QuestManager before the trial button is refreshed.
	/// </summary>
	IEnumerator OnQuestManagerInitialized()
	{
		while (!QuestManager.instance.initialized)
		{
			yield return new WaitForSeconds(0.1f);
		}

		if (featureButtonsPanel)
		{
			featureButtonsPanel.RefreshTrialButton();
		}
	}

	/// <summary>
	/// Same polling pattern, waiting on UserEventManager before the user event buttons are
	/// refreshed.
	/// </summary>
	IEnumerator OnUserEventManagerInitialized()
	{
		while (!UserEventManager.instance.initialized)
		{
			yield return new WaitForSeconds(0.1f);
		}

		if (featureButtonsPanel)
		{
			featureButtonsPanel.RefreshUserEventButtons();
		}
	}

	/// <summary>
	/// Same polling pattern, waiting on UserTournamentManager before the tournament button is
	/// refreshed.
	/// </summary>
	IEnumerator OnUserTournamentManagerInitialized()
	{
		while (!UserTournamentManager.instance.initialized)
		{
			yield return new WaitForSeconds(0.1f);
		}

		if (featureButtonsPanel)
		{
			featureButtonsPanel.RefreshUserTournamentButton();
		}
	}

	/// <summary>
	/// Builds one line per resource from the user's resource dictionary and shows them in an alert.
	/// Ignored while any FTUE is active.
	/// </summary>
	public void OnResourcesHUDClick()
	{
		if (FTUEManager.instance.IsAnyFTUEActive())
		{
			return;
		}

		bool hasHideDividersPowerup = false;
		List<string> messageLines = new List<string>();
		// Resource types outside this list are skipped, whatever the user's metadata holds.
		List<string> allowedResourceTypes = new List<string>() { "Gold", "Wood", "Stone", "Essence", "Shards" };
		foreach (string resourceType in UserManager.instance.metadata.resources.Keys)
		{
			bool isDustResourceFree = hasHideDividersPowerup && ItemPromotionManager.IsDustResource(resourceType);
			if (!isDustResourceFree && !allowedResourceTypes.Contains(resourceType))
			{
				continue;
			}

			int curAmount = ResourceHelper.instance.GetAmount(resourceType);
			int maxAmount = ResourceHelper.instance.GetMaxAmount(resourceType);
			string resourceText = LocalizationHelper.Instance.GetText("ResourceName_" + resourceType.ToString());
			if (resourceType == "Premium")
			{
				messageLines.Add(resourceText + ": " + StringUtil.AbbreviateNumber(curAmount, 2, true));
			}
			else if (resourceType == "Shards")
			{
				// Shards show current and maximum with no harvest rate. The listed types that
				// reach the final branch add a per-hour rate, so a line reads name: current/max
				// (+perHour/hr), with each number passed through StringUtil.AbbreviateNumber.
				messageLines.Add(resourceText + ": " + StringUtil.AbbreviateNumber(curAmount, 2, true) + "/" + StringUtil.AbbreviateNumber(maxAmount, 2, true));
			}
			else if (isDustResourceFree && curAmount > 0)
			{
				messageLines.Add(resourceText + ": " + StringUtil.AbbreviateNumber(curAmount, 2, true));
			}
			else
			{
				int harvestAmount = ResourceHelper.instance.GetTotalHarvestAmountPerHour(resourceType);
				messageLines.Add(resourceText + ": " + StringUtil.AbbreviateNumber(curAmount, 2, true) + "/" + StringUtil.AbbreviateNumber(maxAmount, 2, true) + " (+" + StringUtil.AbbreviateNumber(harvestAmount, 2, true) + "/hr)");
			}
		}
		// Lines are joined with newlines in the order the metadata dictionary enumerates its keys.
		string message = string.Join("\n", messageLines.ToArray());
		DialogManager.instance.ClearDialogStack();
		string title = LocalizationHelper.Instance.GetText("AlertTitle_Resources");
		DialogHelper.DisplayAlert(title, message);
	}

	/// <summary>
	/// Shows the level, XP progress, any active XP bonus, a blank line, then a tip. Ignored while
	/// any FTUE is active.
	/// </summary>
	public void OnUsernameAndXPWidgetClick()
	{
		if (FTUEManager.instance.IsAnyFTUEActive())
		{
			return;
		}

		List<string> messageLines = new List<string>();
		int curLevel = UserHelper.instance.GetLevel();
		string currentLevel = LocalizationHelper.Instance.GetText("CurrentPlayerLevel", new Dictionary<string, string>() { { "level", curLevel.ToString() } });
		messageLines.Add(currentLevel);
		int requiredXPAmt = UserHelper.instance.GetXPRequiredForCurrentLevel();
		int curXPAmt = UserHelper.instance.GetXP();
		// A required amount of int.MaxValue is treated as no further level and shown as the
		// localized Max text. Otherwise the text is current/required, for example 340/500.
		string xpRequiredAmt = requiredXPAmt != int.MaxValue ? curXPAmt + "/" + requiredXPAmt : LocalizationHelper.Instance.GetText("Max");
		string currentXPNextLevel = LocalizationHelper.Instance.GetText("CurrentPlayerXPNextLevel", new Dictionary<string, string>() { { "amount", xpRequiredAmt } });
		messageLines.Add(currentXPNextLevel);
		// A null value means no UserXP bonus is active, and the bonus line is left out.
		object bonusXPValue = BonusHelper.instance.GetActiveBonusValue("UserXP");
		if (bonusXPValue != null)
		{
			string bonusXPAmt = BonusHelper.instance.GetDisplayValue("UserXP", bonusXPValue);
			string bonusXP = LocalizationHelper.Instance.GetText("CurrentPlayerBonusXP", new Dictionary<string, string>() { { "bonusXPPercent", bonusXPAmt } });
			messageLines.Add(bonusXP);
		}
		messageLines.Add(string.Empty);
		string levelUpTip = LocalizationHelper.Instance.GetText("CurrentPlayerUpgradingBuildingsTip");
		messageLines.Add(levelUpTip);
		string message = string.Join("\n", messageLines.ToArray());
		DialogManager.instance.ClearDialogStack();
		string title = LocalizationHelper.Instance.GetText("CurrentPlayerLevelDialogTitle");
		DialogHelper.DisplayAlert(title, message);
	}

	public void OnActivityFeedButtonClick()
	{
	}

	public void OnAddPremiumResourceButtonClick()
	{
		// Stacks the shop over whatever dialog is open and goes straight to its resources page.
		ShopDialog dialog = DialogManager.instance.StackDialog<ShopDialog>();
		dialog.PopulateResources();
	}

	/// <summary>
	/// Shows or hides the feature panel, XP bar and guild button together. Showing the guild button
	/// here does not recheck the guild conditions that Start applies.
	/// </summary>
	public void SetSideElementsVisible(bool visible)
	{
		SetFeatureButtonsPanelActive(visible);

		if (xpBar)
		{
			xpBar.gameObject.SetActive(visible);
		}

		if (guildButton)
		{
			guildButton.gameObject.SetActive(visible);
		}
	}

	public void SetFeatureButtonsPanelActive(bool value)
	{
		if (featureButtonsPanel)
		{
			featureButtonsPanel.gameObject.SetActive(value);
		}
	}

	public void SetCityButtonVisibility(bool visible)
	{
		if (cityButton)
		{
			cityButton.gameObject.SetActive(false);
			return;
		}

		if (cityButton)
		{
			cityButton.gameObject.SetActive(visible);
		}

		if (attackButton)
		{
			attackButton.gameObject.SetActive(!visible);
		}
	}

	public void OnCityButtonClick()
	{
		// Closes only the topmost current dialog. With no dialog open, the click does nothing.
		if (DialogManager.instance.currentDialog == null)
		{
			return;
		}

		DialogManager.instance.currentDialog.Close();
	}

	public void OnAttackButtonClick()
	{
		// Does nothing when the attack dialog is already current, so repeated taps do not reopen
		// it.
		if (DialogManager.instance.currentDialog is AttackDialog)
		{
			return;
		}

		DialogManager.instance.DisplayDialog<AttackDialog>();
	}

	public void UpdateQuestRedDot(bool visible)
	{
		// questsButton must be assigned. The caller in this class checks it before calling.
		UIUtil.SetNotificationDotVisibility(questsButton.gameObject, visible, Color.red);
	}

	public void RefreshNotificationDots()
	{
		// Runs as a coroutine so the checks below are spread over several frames instead of all
		// running in one.
		StartCoroutine(RefreshNotificationDotsAsync());
	}

	IEnumerator RefreshNotificationDotsAsync()
	{
		bool showAttackRedDot = false;
		// The attack dot turns on if any active event schedule has full energy, which is asked
		// only once UserEventManager is ready, or if PVE or PVP energy is full.
		showAttackRedDot |= UserEventManager.instance.initialized && UserEventHelper.instance.HasFullEnergyForAnyActiveScheduleConfigs();
		showAttackRedDot |= EnergyHelper.instance.IsFull("PVEEnergy");
		showAttackRedDot |= EnergyHelper.instance.IsFull("PVPEnergy");
		UIUtil.SetNotificationDotVisibility(attackButton.gameObject, showAttackRedDot, Color.red);

		// Each WaitForEndOfFrame in this coroutine lets a frame finish before the next group of
		// checks runs.
		yield return new WaitForEndOfFrame();

		if (QuestManager.instance.initialized && questsButton)
		{
			bool showQuestsRedDot = QuestManager.instance.HasAnyClaimableQuests();
			HUDManager.instance.UpdateQuestRedDot(showQuestsRedDot);
		}
		yield return new WaitForEndOfFrame();

		if (UserManager.instance.initialized)
		{
			if (unitsButton)
			{
				bool showHeroesRedDot = false;
				showHeroesRedDot |= SquadManager.instance.HasAvailableSlotsThatCanBeFilled();
				UIUtil.SetNotificationDotVisibility(unitsButton.gameObject, showHeroesRedDot, Color.red);
				yield return new WaitForEndOfFrame();
			}

			if (shopButton)
			{
				IAPManager.instance.UpdateBundleStatus();

				bool showShopRedDot = false;
				// The build button takes only the unbuilt-building result. Its dot is set before
				// free packs and shard packs are ORed in, so those never affect it.
				showShopRedDot |= ShopHelper.instance.HasUnbuiltBuildingUnlocked();
				if (buildButton && buildButton.gameObject.activeInHierarchy)
				{
					// Set only while the build button is active in the hierarchy, for example not
					// in the assault scene where Start hides it.
					UIUtil.SetNotificationDotVisibility(buildButton.gameObject, showShopRedDot, Color.red);
				}
				yield return new WaitForEndOfFrame();

				showShopRedDot |= ShopHelper.instance.HasFreeWeaponPackAvailable();
				yield return new WaitForEndOfFrame();
				showShopRedDot |= ShopHelper.instance.HasFreeHeroPackAvailable();
				yield return new WaitForEndOfFrame();
				showShopRedDot |= ShopHelper.instance.CanAffordAnyHeroShardPack();
				yield return new WaitForEndOfFrame();
				// The red and yellow dots on the shop button are set by separate calls, each aimed
				// at the dot of its own color, so both can show at once.
				UIUtil.SetNotificationDotVisibility(shopButton.gameObject, showShopRedDot, Color.red);

				bool showShopYellowDot = ShopHelper.instance.HasSuggestedResourcesIAPBundle();
				showShopYellowDot |= ShopHelper.instance.HasUnseenHeroGachaBox();
				showShopYellowDot |= ShopHelper.instance.HasUnseenWeaponGachaBox();

				UIUtil.SetNotificationDotVisibility(shopButton.gameObject, showShopYellowDot, Color.yellow);
			}
		}
		yield return new WaitForEndOfFrame();

		if (guildLockIcon && GuildManager.instance.initialized)
		{
			// Once the user is a guild member or has built the guild building, the lock icon is
			// destroyed rather than hidden. On later runs the destroyed reference tests false and
			// this block is skipped.
			if (GuildHelper.instance.IsGuildMember() || GuildHelper.instance.HasBuiltGuildBuilding())
			{
				Destroy(guildLockIcon.gameObject);
			}
		}

		if (socialButton)
		{
			bool socialButtonRedDot = false;
			if (GuildManager.instance.initialized)
			{
				socialButtonRedDot |= this.guildRedDot;
			}

			// The activity feed is asked only when the guild state has not already turned the red
			// dot on.
			if (!socialButtonRedDot && ActivityFeedManager.instance != null)
			{
				socialButtonRedDot |= ActivityFeedManager.instance.DesiresRedDot();
			}

			UIUtil.SetNotificationDotVisibility(socialButton.gameObject, socialButtonRedDot, Color.red);

			bool socialButtonYellowDot = false;
			// Unlike the red dot, no GuildManager check is made here, because guildYellowDot
			// already returns false until that manager is initialized.
			socialButtonYellowDot |= this.guildYellowDot;

			UIUtil.SetNotificationDotVisibility(socialButton.gameObject, socialButtonYellowDot, Color.yellow);
		}

		if (settingsButton)
		{
			bool showSettingsRedDot = VIPHelper.instance.ShouldShowRedDot();
			UIUtil.SetNotificationDotVisibility(settingsButton.gameObject, showSettingsRedDot, Color.red);
		}

		// Gift buttons are refreshed only when the activity feed manager exists.
		if (ActivityFeedManager.instance != null && featureButtonsPanel != null)
		{
			featureButtonsPanel.RefreshGiftButtons();
		}
	}

	/// <summary>
	/// True when one of these holds: a non-member has the guild building item available but has not
	/// built it; a member can unlock a chest, or a chest can be claimed; or the guild boss wants a
	/// red dot. Always false until GuildManager is initialized.
	/// </summary>
	bool guildRedDot
	{
		get
		{
			bool guildRedDot = false;
			if (GuildManager.instance.initialized)
			{
				guildRedDot |= !GuildHelper.instance.IsGuildMember() && GuildHelper.instance.IsGuildBuildingItemAvailable() && !GuildHelper.instance.HasBuiltGuildBuilding();
				guildRedDot |= GuildHelper.instance.IsGuildMember() && GuildHelper.instance.CanUnlockChest() || GuildHelper.instance.CanClaimChest();
				guildRedDot |= GuildBossHelper.instance.ShouldShowRedDot();
			}
			return guildRedDot;
		}
	}

	/// <summary>
	/// Combines the research, guild owner and guild boss yellow-dot checks. Always false until
	/// GuildManager is initialized.
	/// </summary>
	bool guildYellowDot
	{
		get
		{
			bool guildYellowDot = false;
			if (GuildManager.instance.initialized)
			{
				guildYellowDot |= GuildResearchHelper.instance.ShouldShowYellowDot();
				guildYellowDot |= GuildHelper.instance.ShouldShowGuildOwnerYellowDot();
				guildYellowDot |= GuildBossHelper.instance.ShouldShowYellowDot();
			}
			return guildYellowDot;
		}
	}

	public void OnQuestButtonClick()
	{
		// Opens the quest menu first. The red dot on the button is then moved back to its anchor
		// and its LeanTween tweens are cancelled, which stops any animation running on it.
		QuestManager.instance.DisplayQuestMenuDialog();

		if (questsButton)
		{
			GameObject dot = UIUtil.FindDot(questsButton.gameObject, Color.red);
			if (dot)
			{
				RectTransform dotTransform = dot.GetComponent<RectTransform>();
				if (dotTransform != null)
				{
					dotTransform.anchoredPosition = Vector3.zero;
				}
				LeanTween.cancel(dot);
			}
		}
	}

	public void OnShopButtonClickOLD()
	{
		if (DialogManager.instance.currentDialog is ShopDialog)
		{
			return;
		}

		DialogManager.instance.DisplayDialog<ShopDialog>();
	}

	public void OnBuildButtonClick()
	{
		// Opens the shop with DisplayDialog and goes straight to its building list, without
		// passing through the shop list dialog.
		ShopDialog dialog = DialogManager.instance.DisplayDialog<ShopDialog>();
		dialog.PopulateBuildings();
	}

	/// <summary>
	/// Opens a GenericListDialog tagged Shop, with four entries that each stack a ShopDialog page.
	/// Tapping while the Shop list is already current does nothing.
	/// </summary>
	public void OnShopButtonClick()
	{
		GenericListDialog currentListDialog = DialogManager.instance.currentDialog as GenericListDialog;
		if (currentListDialog != null && currentListDialog.type == GenericListDialog.GenericListDialogType.Shop)
		{
			return;
		}

		GenericListDialog dialog = DialogManager.instance.DisplayDialog<GenericListDialog>();
		if (dialog)
		{
			dialog.type = GenericListDialog.GenericListDialogType.Shop;
			dialog.SetTitleText(LocalizationHelper.Instance.GetText("MenuLayout_NavigationBar_ButtonContainer_ButtonLayout_ShopPadder_ShopButton_Text"));

			// After the tap action, AddItem takes dot predicates. The red-dot lambdas here reuse
			// the same ShopHelper checks that RefreshNotificationDotsAsync uses for the shop
			// button, and the yellow-dot lambda comes after a null argument.
			GenericListItem buildingsItem = dialog.AddItem("ShopBuildings", "gui/icons/shop/BuildingsShopIcon", () =>
			{
				// Only the buildings and heroes entries send the SHOP_TAB_CLICKED PlayMaker global
				// event. Buildings sends it before stacking the dialog, heroes after. Equipment
				// and resources send none.
				PlayMakerUtil.SendGlobalEvent("SHOP_TAB_CLICKED");
				ShopDialog shopDialog = DialogManager.instance.StackDialog<ShopDialog>();
				shopDialog.PopulateBuildings();
			}, false, () => {
				bool notifDot = ShopHelper.instance.HasUnbuiltBuildingUnlocked();
				return notifDot;
			});
			buildingsItem.gameObject.name = "BuildingsButton";

			GenericListItem heroesItem = dialog.AddItem("ShopUnits", "gui/icons/shop/HeroesShopIcon", () =>
			{
				ShopDialog shopDialog = DialogManager.instance.StackDialog<ShopDialog>();
				PlayMakerUtil.SendGlobalEvent("SHOP_TAB_CLICKED");
				shopDialog.PopulateUnits();
			}, false, () => {
				bool notifDot = ShopHelper.instance.HasFreeHeroPackAvailable();
				notifDot |= ShopHelper.instance.CanAffordAnyHeroShardPack();
				return notifDot;
			}, null, () => {
				return ShopHelper.instance.HasUnseenHeroGachaBox();
			});
			heroesItem.gameObject.name = "HeroesButton";

			dialog.AddItem("ShopEquipment", "gui/icons/shop/WeaponsShopIcon", () =>
			{
				ShopDialog shopDialog = DialogManager.instance.StackDialog<ShopDialog>();
				shopDialog.PopulateEquipment();
			}, false, () => {
				return ShopHelper.instance.HasFreeWeaponPackAvailable();
			}, null, () => {
				return ShopHelper.instance.HasUnseenWeaponGachaBox();
			});

			dialog.AddItem("ShopResources", "LargePremiumIcon", () =>
			{
				ShopDialog shopDialog = DialogManager.instance.StackDialog<ShopDialog>();
				shopDialog.PopulateResources();
			}, false, null, null, () => {
				return ShopHelper.instance.HasSuggestedResourcesIAPBundle();
			});
		}
	}

	public void OnSocialButtonClick()
	{
		OpenSocialDialog();
	}

	/// <summary>
	/// Builds the Social list and does nothing if that list is already current. The platform
	/// decides the sign-in entry: on Android the identity counts as verified and the icon is
	/// gpicon. On iPhone the identity is never verified here, so a connected player gets neither a
	/// connect nor a disconnect entry. Other platforms get no sign-in entry.
	/// </summary>
	public void OpenSocialDialog()
	{
		GenericListDialog currentListDialog = DialogManager.instance.currentDialog as GenericListDialog;
		if (currentListDialog != null && currentListDialog.type == GenericListDialog.GenericListDialogType.Social)
		{
			return;
		}

		GenericListDialog dialog = DialogManager.instance.DisplayDialog<GenericListDialog>();
		if (dialog)
		{
			dialog.type = GenericListDialog.GenericListDialogType.Social;
			dialog.SetTitleText(LocalizationHelper.Instance.GetText("DialogTitle_SocialTopLevelDialog"));

			bool isUserGCConnected = PlatformBindings.IsUserGCConnected();
			bool isUserGCIdentityVerified = false;
			string gameCenterIconName = null;
			string buttonName = null;

			if (Application.platform == RuntimePlatform.Android)
			{
				gameCenterIconName = "gpicon";
				isUserGCIdentityVerified = true;
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				gameCenterIconName = "gciOS7";
			}

			if (gameCenterIconName != null && isUserGCConnected && isUserGCIdentityVerified)
			{
				buttonName = "GC_Disconnect";
				dialog.AddItem(buttonName, "gui/icons/" + gameCenterIconName, OnGameCenterButtonClick);
			}
			else if (gameCenterIconName != null && !isUserGCConnected)
			{
				buttonName = "GC_Connect";
				dialog.AddItem(buttonName, "gui/icons/" + gameCenterIconName, OnGameCenterButtonClick);
			}

			// The Guilds entry uses the same guildRedDot and guildYellowDot properties as the
			// social button in RefreshNotificationDotsAsync.
			dialog.AddItem("Guilds", "gui/icons/campaign/ico_guild", OnGuildButtonClick, false, () => {
				return guildRedDot;
			}, null, () =>
			{
				return guildYellowDot;
			});

			// The Tournaments entry appears only while the current user is in a user tournament.
			if (UserTournamentHelper.instance.IsCurrentUserInUserTournament())
			{
				dialog.AddItem("Tournaments", "gui/rightpanel/UserTournamentButton", () =>
				{
					DialogManager.instance.StackDialog<UserTournamentMenuDialog>();
				});
			}

			dialog.AddItem("BattleLog", "gui/icons/campaign/ico_battlelog", () =>
			{
				DialogManager.instance.StackDialog<ActivityFeedDialog>();
			}, false, () => {
				return ActivityFeedManager.instance.DesiresRedDot();
			});

			// The Forums entry is added only when the API and its Mobile interface exist, and the
			// same check is repeated when it is tapped.
			if (KongregateAPI.GetAPI() != null && (KongregateAPI.GetAPI() as KongregateAPI).Mobile != null)
			{
				dialog.AddItem("Forums", "gui/icons/buttons/GuildChatIcon", () =>
				{
					if (KongregateAPI.GetAPI() != null && (KongregateAPI.GetAPI() as KongregateAPI).Mobile != null)
					{
						(KongregateAPI.GetAPI() as KongregateAPI).Mobile.OpenKongregateWindow("forums");
					}
				});
			}

			dialog.AddItem("Leaderboards", "gui/icons/campaign/PVPMedalIcon", () =>
			{
				DialogManager.instance.StackDialog<LeaderboardDialog>();
			});

			dialog.AddItem("Connect", "gui/kongregate_button", OnKButtonClick);

			if (isUserGCConnected)
			{
				dialog.AddItem("GC_Achievements", "gui/icons/" + gameCenterIconName, OnGameCenterAchievementsButtonClick);
			}
		}
	}

	/// <summary>
	/// Applies the same platform rule as OpenSocialDialog. It signs out only when connected and
	/// verified, which only Android reaches, and shows the login when not connected. In every case
	/// it then closes the current dialog through OnCityButtonClick.
	/// </summary>
	public void OnGameCenterButtonClick()
	{
		bool isUserGCConnected = PlatformBindings.IsUserGCConnected();
		bool isUserGCIdentityVerified = false;

		if (Application.platform == RuntimePlatform.Android)
		{
			isUserGCIdentityVerified = true;
		}

		if (isUserGCConnected && isUserGCIdentityVerified)
		{
			PlatformBindings.SignOutOfGameCenter();
		}
		else if (!isUserGCConnected)
		{
			PlatformBindings.PresentGameCenterLogin();
		}
		OnCityButtonClick();
	}

	public void OnGameCenterAchievementsButtonClick()
	{
		PlatformBindings.ShowGameCenterAchievements();
	}

	/// <summary>
	/// Builds the Equipment list and does nothing if that list is already current. The level-up and
	/// rank-up entries are locked below their required user level, and their handlers check the
	/// same level again.
	/// </summary>
	public void OnEquipmentButtonClick()
	{
		GenericListDialog currentListDialog = DialogManager.instance.currentDialog as GenericListDialog;
		if (currentListDialog != null && currentListDialog.type == GenericListDialog.GenericListDialogType.Equipment)
		{
			return;
		}

		GenericListDialog dialog = DialogManager.instance.DisplayDialog<GenericListDialog>();
		if (dialog)
		{
			dialog.type = GenericListDialog.GenericListDialogType.Equipment;
			dialog.SetTitleText(LocalizationHelper.Instance.GetText("DialogTitle_ItemsTopLevelDialog"));

			dialog.AddItem("EquipmentItemBuy", "gui/icons/buttons/BuyItemsIcon", () =>
			{
				ShopDialog shopDialog = DialogManager.instance.StackDialog<ShopDialog>();
				shopDialog.PopulateEquipment();
			}, true, () => {
				return ShopHelper.instance != null ? ShopHelper.instance.HasFreeWeaponPackAvailable() : false;
			});

			dialog.AddItem("EquipmentItemView", "gui/icons/buttons/ItemInfoIcon", OpenEquipmentInfoDialog);

			GenericListItem upgradeItem = dialog.AddItem("EquipmentItemLevelUp", "gui/icons/buttons/ItemLevelUpIcon", OpenEquipmentLevelUpDialog);
			upgradeItem.LockIfBelowLevel(ExperientialItemUtil.GetRequiredUserLevelForLevelFusion(ItemType.EquipmentItem));
			
			upgradeItem = dialog.AddItem("EquipmentItemRankUp", "gui/icons/buttons/ItemRankUp", OpenEquipmentRankUpDialog, false, null, null, () => {
				return ExperientialItemHelper.instance.HasAnyItemThatCanBeRankedAndHasMatch(typeof(EquipmentItemModel));
			});
			upgradeItem.LockIfBelowLevel(ExperientialItemUtil.GetRequiredUserLevelForRankFusion(ItemType.EquipmentItem));
		}
	}

	public void OpenEquipmentInfoDialog()
	{
		ExperientialItemSelectDialog dialog = DialogManager.instance.StackDialog<ExperientialItemSelectDialog>();
		if (dialog)
		{
			dialog.gridItemClickAction = ExperientialItemGridItem.Action.Info;
			dialog.Populate(typeof(EquipmentItemModel), "BrowseItems", ExperientialItemSelectDialog.InteractableOption.All);
		}
	}

	/// <summary>
	/// Logs a warning and stops until UserManager is ready. It then compares the user's level with
	/// the rank fusion requirement for equipment. For example, level 9 against a requirement of 10
	/// shows the RankFusionRequiredUserLevel alert with level set to 10.
	/// </summary>
	public void OpenEquipmentRankUpDialog()
	{
		if (!UserManager.instance.initialized)
		{
			Debug.LogWarning("User has not been initialized yet.");
			return;
		}

		int requiredUserLevel = ExperientialItemUtil.GetRequiredUserLevelForRankFusion(ItemType.EquipmentItem);
		if (UserManager.instance.metadata.level >= requiredUserLevel)
		{
			ExperientialItemSelectDialog dialog = DialogManager.instance.StackDialog<ExperientialItemSelectDialog>();
			if (dialog)
			{
				dialog.gridItemClickAction = ExperientialItemGridItem.Action.RankUp;
				// Rank-up shows only items eligible for rank fusion and marks those with a rank-up
				// match using the yellow-dot interactable option.
				dialog.Populate(typeof(EquipmentItemModel), FilterOption.RankFusionEligible, ExperientialItemSelectDialog.InteractableOption.YellowDotRankUpMatch);
			}
		}
		else
		{
			Dictionary<string, string> localizationKeyMapping = new Dictionary<string, string>() {
				{ "level", requiredUserLevel.ToString() }
			};
			DialogHelper.DisplayAlert("RankFusionRequiredUserLevel", localizationKeyMapping);
		}
	}

	/// <summary>
	/// Same gate as rank-up, but uses the level fusion requirement, lists level-fusion-eligible
	/// items, and leaves every item interactable.
	/// </summary>
	public void OpenEquipmentLevelUpDialog()
	{
		if (!UserManager.instance.initialized)
		{
			Debug.LogWarning("User has not been initialized yet.");
			return;
		}

		int requiredUserLevel = ExperientialItemUtil.GetRequiredUserLevelForLevelFusion(ItemType.EquipmentItem);
		if (UserManager.instance.metadata.level >= requiredUserLevel)
		{
			ExperientialItemSelectDialog dialog = DialogManager.instance.StackDialog<ExperientialItemSelectDialog>();
			if (dialog)
			{
				dialog.gridItemClickAction = ExperientialItemGridItem.Action.LevelUp;
				dialog.Populate(typeof(EquipmentItemModel), FilterOption.LevelFusionEligible, ExperientialItemSelectDialog.InteractableOption.All);
			}
		}
		else
		{
			Dictionary<string, string> localizationKeyMapping = new Dictionary<string, string>() {
				{ "level", requiredUserLevel.ToString() }
			};
			DialogHelper.DisplayAlert("LevelFusionRequiredUserLevel", localizationKeyMapping);
		}
	}

	/// <summary>
	/// Builds the Units list and does nothing if a Units list is already current. It lists edit
	/// squad, unit info and item info entries.
	/// </summary>
	public void OnUnitsButtonClick()
	{
		GenericListDialog currentListDialog = DialogManager.instance.currentDialog as GenericListDialog;
		if (currentListDialog != null && currentListDialog.type == GenericListDialog.GenericListDialogType.Units)
		{
			return;
		}

		GenericListDialog dialog = DialogManager.instance.DisplayDialog<GenericListDialog>();
		if (dialog)
		{
			dialog.type = GenericListDialog.GenericListDialogType.Units;
			dialog.SetTitleText(LocalizationHelper.Instance.GetText("DialogTitle_HeroesTopLevelDialog"));

			dialog.AddItem("UnitItemEditSquad", "gui/icons/buttons/EditPartyIcon", () =>
			{
				DialogManager.instance.StackDialog<SquadDialog>();
			}, false, () => {
				// The edit-squad red dot uses the same SquadManager check as the units button dot,
				// and returns false when SquadManager does not exist.
				return SquadManager.instance != null ? SquadManager.instance.HasAvailableSlotsThatCanBeFilled() : false;
			});

			dialog.AddItem("UnitItemView", "gui/icons/buttons/HeroInfoIcon", OpenUnitInfoDialog);

			dialog.AddItem("EquipmentItemView", "gui/icons/buttons/ItemInfoIcon", OpenEquipmentInfoDialog);

			// The Materials entry appears when either equipment or unit promotion is enabled.
			if (ItemPromotionManager.IsEquipmentPromotionEnabled() || ItemPromotionManager.IsUnitPromotionEnabled())
			{
				dialog.AddItem("Materials", "Materials_Icon", () =>
				{
					DialogManager.instance.StackDialog<MaterialsDialog>();
				});
			}
		}
	}

	/// <summary>
	/// Opens the item browser on unit models with the Info click action, the BrowseUnits setting
	/// and every item interactable.
	/// </summary>
	public void OpenUnitInfoDialog()
	{
		ExperientialItemSelectDialog dialog = DialogManager.instance.StackDialog<ExperientialItemSelectDialog>();
		if (dialog)
		{
			dialog.gridItemClickAction = ExperientialItemGridItem.Action.Info;
			dialog.Populate(typeof(UnitItemModel), "BrowseUnits", ExperientialItemSelectDialog.InteractableOption.All);
		}
	}

	/// <summary>
	/// Same user-level gate as OpenEquipmentRankUpDialog, applied to unit items.
	/// </summary>
	public void OpenUnitRankUpDialog()
	{
		if (!UserManager.instance.initialized)
		{
			Debug.LogWarning("User has not been initialized yet.");
			return;
		}

		int requiredUserLevel = ExperientialItemUtil.GetRequiredUserLevelForRankFusion(ItemType.UnitItem);
		if (UserManager.instance.metadata.level >= requiredUserLevel)
		{
			ExperientialItemSelectDialog dialog = DialogManager.instance.StackDialog<ExperientialItemSelectDialog>();
			if (dialog)
			{
				dialog.gridItemClickAction = ExperientialItemGridItem.Action.RankUp;
				dialog.Populate(typeof(UnitItemModel), FilterOption.RankFusionEligible, ExperientialItemSelectDialog.InteractableOption.YellowDotRankUpMatch);
			}
		}
		else
		{
			Dictionary<string, string> localizationKeyMapping = new Dictionary<string, string>() {
				{ "level", requiredUserLevel.ToString() }
			};
			DialogHelper.DisplayAlert("RankFusionRequiredUserLevel", localizationKeyMapping);
		}
	}

	/// <summary>
	/// Same user-level gate as OpenEquipmentLevelUpDialog, applied to unit items.
	/// </summary>
	public void OpenUnitLevelUpDialog()
	{
		if (!UserManager.instance.initialized)
		{
			Debug.LogWarning("User has not been initialized yet.");
			return;
		}

		int requiredUserLevel = ExperientialItemUtil.GetRequiredUserLevelForLevelFusion(ItemType.UnitItem);
		if (UserManager.instance.metadata.level >= requiredUserLevel)
		{
			ExperientialItemSelectDialog dialog = DialogManager.instance.StackDialog<ExperientialItemSelectDialog>();
			if (dialog)
			{
				dialog.gridItemClickAction = ExperientialItemGridItem.Action.LevelUp;
				dialog.Populate(typeof(UnitItemModel), FilterOption.LevelFusionEligible, ExperientialItemSelectDialog.InteractableOption.All);
			}
		}
		else
		{
			Dictionary<string, string> localizationKeyMapping = new Dictionary<string, string>() {
				{ "level", requiredUserLevel.ToString() }
			};
			DialogHelper.DisplayAlert("LevelFusionRequiredUserLevel", localizationKeyMapping);
		}
	}

	/// <summary>
	/// Skill-up has no user-level gate. It only waits for UserManager before listing
	/// skill-up-eligible units.
	/// </summary>
	public void OpenUnitSkillUpDialog()
	{
		if (!UserManager.instance.initialized)
		{
			Debug.LogWarning("User has not been initialized yet.");
			return;
		}

		ExperientialItemSelectDialog dialog = DialogManager.instance.StackDialog<ExperientialItemSelectDialog>();
		if (dialog)
		{
			dialog.gridItemClickAction = ExperientialItemGridItem.Action.SkillUp;
			dialog.Populate(typeof(UnitItemModel), FilterOption.SkillUpEligible, ExperientialItemSelectDialog.InteractableOption.All);
		}
	}

	/// <summary>
	/// Builds the More list and does nothing if that list is already current. Analytics are tracked
	/// on every other path, including when DisplayDialog returns null.
	/// </summary>
	public void OnSettingsButtonClick()
	{
		GenericListDialog currentListDialog = DialogManager.instance.currentDialog as GenericListDialog;
		if (currentListDialog != null && currentListDialog.type == GenericListDialog.GenericListDialogType.More)
		{
			return;
		}

		GenericListDialog dialog = DialogManager.instance.DisplayDialog<GenericListDialog>();
		if (dialog)
		{
			dialog.type = GenericListDialog.GenericListDialogType.More;
			dialog.SetTitleText(LocalizationHelper.Instance.GetText("DialogTitle_MoreDialog"));

			if (VIPHelper.instance.IsEnabled())
			{
				dialog.AddItem("VIPMenuItem", "UI/icons/buttons/VIPIcon", () => {
					VIPDialog vipDialog = DialogManager.instance.StackDialog<VIPDialog>();
					if (vipDialog)
					{
						vipDialog.Populate("city");
					}

					// The VIP entry passes VIPHelper.ShouldShowRedDot as its red-dot predicate,
					// the same check used for the settings button dot.
					AnalyticsHelper.TrackNavAction("city", "more", "vip");
				}, true, VIPHelper.instance.ShouldShowRedDot);
			}

			dialog.AddItem("Notifications", "gui/icons/buttons/GoldPlusIcon", () =>
			{
				DialogManager.instance.StackDialog<NotifPermissionDialog>();
			});

			dialog.AddItem("Settings", "gui/icons/buttons/GoldPlusIcon", () =>
			{
				DialogManager.instance.StackDialog<SettingsDialog>();
			});

			dialog.AddItem("AccountInfo", "gui/icons/attributes/GoldPlusIcon", () =>
			{
				string title = LocalizationHelper.Instance.GetText("DialogListTitle_AccountInfo");
				string message = string.Empty;
				// The object id and username appear only when a user is loaded. Otherwise the
				// alert body is empty.
				if (UserManager.instance.initialized && UserManager.instance.currentUser != null)
				{
					message += "User ID: " + UserManager.instance.currentUser.objectId + "\n";
					message += "User Name: " + UserManager.instance.currentUser.username + "\n";
				}
				DialogHelper.DisplayAlert(title, message, null, true);
			});

			dialog.AddItem("Languages", "gui/icons/resource/PVPEnergyIcon", () =>
			{
				DialogManager.instance.StackDialog<LanguageSelectDialog>();
			});

			// The account admin and network debug entries appear only in development mode. The
			// console is opened with DisplayDialog and marked closable.
			if (ConfigManager.GetInstance().developmentMode)
			{
				dialog.AddItem("AccountAdmin", "gui/icons/attributes/HealthIcon", () =>
				{
					DialogManager.instance.StackDialog<ParseAdminDialog>();
				});

                dialog.AddItem("NetworkDebug", "gui/icons/items/DefaultIcon", () =>
                {
                    ConsoleDialog consoleDialog = DialogManager.instance.DisplayDialog<ConsoleDialog>();
                    consoleDialog.allowClose = true;
                });
			}
		}

		AnalyticsHelper.TrackNavAction("city", "hud", "more");
	}

	/// <summary>
	/// Checked in this order: a disabled-guild alert; the guild menu if the guild building exists
	/// (not reopened if already current); a confirm that buys guild_hall_lv1 when the building item
	/// is available; otherwise a locked alert.
	/// </summary>
	public void OnGuildButtonClick()
	{
		if (GuildManager.instance.disabled)
		{
			DialogHelper.DisplayAlert(TransactionWarning.GuildDisabled.ToString());
		}
		else if (GuildHelper.instance.HasBuiltGuildBuilding())
		{
			if (!(DialogManager.instance.currentDialog is GuildMenuDialog))
			{
				DialogManager.instance.DisplayDialog<GuildMenuDialog>();
			}
		}
		else if (GuildHelper.instance.IsGuildBuildingItemAvailable())
		{
			DialogHelper.DisplayConfirm(LocalizationHelper.Instance.GetPrefixedText("PlaceGuildHall", "ConfirmTitle_"), LocalizationHelper.Instance.GetPrefixedText("PlaceGuildHall", "ConfirmMessage_"), () => {
				ShopHelper.instance.BuyBuildingItem("guild_hall_lv1");
			});
		}
		else
		{
			DialogHelper.DisplayAlert("GuildLocked");
		}
	}

	public void OnKButtonClick()
	{
		// Opens the K window only when the API is present.
		KongregateAPI api = KongregateAPI.GetAPI();
		if (api != null)
		{
			api.Mobile.OpenKongregateWindow();
		}
	}

	public void RefreshLevelEditorMenu()
	{
		if (levelEditorMenu)
		{
			levelEditorMenu.Populate();
		}
	}

	public void ShowLevelEditorMessage(string msg)
	{
		if (levelEditorMenu)
		{
			levelEditorMenu.ShowMessage(msg);
		}
	}

	public void ShowLevelEditorError(string msg)
	{
		if (levelEditorMenu)
		{
			levelEditorMenu.ShowError(msg);
		}
	}

	public void SetDebugText(string text)
	{
		// Looks the label up by name on every call. GameObject.Find returns only active objects,
		// so this does nothing unless an active object named DebugText exists.
		GameObject label = GameObject.Find("DebugText");
		if (label != null)
		{
			UIUtil.SetText(label, text);
		}
	}

	public void SetUsername(string username)
	{
		if (usernameLabel)
		{
			usernameLabel.text = username;
		}
	}

	/// <summary>
	/// Refreshes every registered meter, and only once UserManager is initialized. The tween flag
	/// is passed on to RefreshResource.
	/// </summary>
	public void RefreshResources(bool tween=false)
	{
		if (UserManager.instance.initialized)
		{
			foreach (string resourceType in m_resourceMeters.Keys)
			{
				RefreshResource(resourceType, tween);
			}
		}
	}

	/// <summary>
	/// A maximum of zero or less hides the meter. For example, a resource with capacity 0 stays
	/// hidden, while 800 of 1000 shows 800 against 1000. Clamping is turned off so an amount above
	/// capacity still displays. With tween set, the value goes to tweenValue instead of
	/// currentValue.
	/// </summary>
	public void RefreshResource(string resourceType, bool tween=false)
	{
		if (UserManager.instance.initialized && m_resourceMeters.ContainsKey(resourceType))
		{
			ProgressBarBehaviour meter = m_resourceMeters[resourceType];
			if (meter)
			{
				int maxAmt = ResourceHelper.instance.GetMaxAmount(resourceType);
				if (maxAmt > 0)
				{
					meter.gameObject.SetActive(true);
					meter.maxValue = maxAmt;
					meter.clampToMaxValue = false;			
					if (tween) 
					{
						meter.tweenValue = ResourceHelper.instance.GetAmount(resourceType);
					} 
					else
					{
						meter.currentValue = ResourceHelper.instance.GetAmount(resourceType);
					}
				}
				else
				{
					meter.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Formatter assigned to every meter in Awake. It truncates the current value to int, so 1234.9
	/// becomes 1234 before abbreviation.
	/// </summary>
	public string GetResourceMeterText(ProgressBarBehaviour progressBar)
	{
		return StringUtil.AbbreviateNumber((int)(progressBar.currentValue), 1, true);
	}
		
	/// <summary>
	/// Unlike most methods here, this does not null-check Navbar. The build button is shown or
	/// hidden together with it.
	/// </summary>
	public void ShowNavbar()
	{
		Navbar.SetActive(true);

		if (buildButton)
		{
			buildButton.gameObject.SetActive(true);
		}
	}

	public void HideNavbar()
	{
		Navbar.SetActive(false);

		if (buildButton)
		{
			buildButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Stores the callback before showing the buttons. A later call replaces the earlier callback.
	/// Clicking does not clear it; only HideAcceptAndCancelButtons does, so the owner hides the
	/// buttons when it is done.
	/// </summary>
	public void ShowAcceptAndCancelButtons(AcceptOrCancelDelegate callback, bool interactable=true)
	{
		m_acceptOrCancelCallback = callback;

		if (AcceptButton)
		{
			AcceptButton.SetActive(true);
			SetAcceptButtonInteractable(interactable);
		}

		if (CancelButton)
		{
			CancelButton.SetActive(true);
			SetCancelButtonInteractable(interactable);
		}

		AnimateInShowAcceptButton();
	}

	/// <summary>
	/// Clears the callback first, then hides and disables both buttons, so a late click reaches no
	/// one.
	/// </summary>
	public void HideAcceptAndCancelButtons()
	{
		m_acceptOrCancelCallback = null;

		if (AcceptButton)
		{
			AcceptButton.SetActive(false);
			SetAcceptButtonInteractable(false);
		}

		if (CancelButton)
		{
			CancelButton.SetActive(false);
			SetCancelButtonInteractable(false);
		}
	}

	/// <summary>
	/// Both buttons start 200 units below their resting spots, (-5, 5) and (5, 5), and slide up
	/// over 0.2 seconds with an overshooting ease. For example, accept starts at (-5, -195).
	/// </summary>
	private void AnimateInShowAcceptButton()
	{
		RectTransform acceptButtonRect = AcceptButton.GetComponent<RectTransform>();
		RectTransform cancelButtonRect = CancelButton.GetComponent<RectTransform>();

		Vector3 acceptUpPos = new Vector3(-5.0f, 5.0f, 0.0f);
		Vector3 cancelUpPos = new Vector3(5.0f, 5.0f, 0.0f);

		acceptButtonRect.anchoredPosition = acceptUpPos - new Vector3(0.0f, 200.0f, 0.0f);
		cancelButtonRect.anchoredPosition = cancelUpPos - new Vector3(0.0f, 200.0f, 0.0f);

		LeanTween.move(acceptButtonRect, acceptUpPos, 0.2f).setEase(LeanTweenType.easeOutBack);
		LeanTween.move(cancelButtonRect, cancelUpPos, 0.2f).setEase(LeanTweenType.easeOutBack);
	}

	public void SetAcceptButtonInteractable(bool interactable)
	{
		if (AcceptButton)
		{
			// The Button sits on a child named Icon, not on the button object itself. If that
			// child is missing, interactability is left unchanged.
			Button button = AcceptButton.GetChildComponent<Button>("Icon", false);
			if (button)
			{
				button.interactable = interactable;
			}
		}
	}

	public void SetCancelButtonInteractable(bool interactable)
	{
		if (CancelButton)
		{
			Button button = CancelButton.GetChildComponent<Button>("Icon", false);
			if (button)
			{
				button.interactable = interactable;
			}
		}
	}

	/// <summary>
	/// Passes true to the stored callback. Nothing happens while no callback is stored.
	/// </summary>
	public void OnAcceptButtonClick()
	{
		if (m_acceptOrCancelCallback != null)
		{
			m_acceptOrCancelCallback(true);
		}
	}

	/// <summary>
	/// Passes false to the stored callback. Nothing happens while no callback is stored.
	/// </summary>
	public void OnCancelButtonClick()
	{
		if (m_acceptOrCancelCallback != null)
		{
			m_acceptOrCancelCallback(false);
		}
	}

	/// <summary>
	/// Reads activeSelf, so it stays true through the slide-out until HideContextMenuDisplay runs
	/// when the tween finishes.
	/// </summary>
	public bool isContextMenuVisible
	{
		get
		{
			return contextMenu ? contextMenu.gameObject.activeSelf : false;
		}
	}

	public GameObject contextMenuSelectedItem
	{
		get
		{
			return contextMenu ? contextMenu.selectedItem : null;
		}
	}

	/// <summary>
	/// Activates the menu, fills it with buttons for the selected object, then slides it in from
	/// the out position.
	/// </summary>
	public void ShowContextMenu(List<HUDContextMenuButton> buttons, GameObject selectedItem)
	{
		if (contextMenu)
		{
			contextMenu.gameObject.SetActive(true);
			contextMenu.Populate(buttons, selectedItem);
			AnimateInContextMenu();
		}
	}

	/// <summary>
	/// Same sequence as the other overload, filled from an icon and one or two text lines instead
	/// of a selected object.
	/// </summary>
	public void ShowContextMenu(List<HUDContextMenuButton> buttons, Sprite iconSprite, string mainTextValue, string subTextValue="")
	{
		if (contextMenu)
		{
			contextMenu.gameObject.SetActive(true);
			contextMenu.Populate(buttons, iconSprite, mainTextValue, subTextValue);
			AnimateInContextMenu();
		}
	}

	public void SetContextMenuActive(bool value)
	{
		if (contextMenu)
		{
			contextMenu.gameObject.SetActive(value);
		}
	}

	/// <summary>
	/// Hides the menu at once, with no animation and without clearing the selected item, unlike
	/// HideContextMenu.
	/// </summary>
	public void HideContextMenuDisplay()
	{
		SetContextMenuActive (false);
	}

	/// <summary>
	/// Clears the selected item first, then slides the menu out. The menu is deactivated only when
	/// that tween completes.
	/// </summary>
	public void HideContextMenu()
	{
		if (contextMenu)
		{
			contextMenu.ClearSelectedItem();
			AnimateOutContextMenu();
		}
	}

	/// <summary>
	/// Outside design mode the in position is the origin. In design mode, main and sub text heights
	/// of 40 and 30 in a parent 60 high give a y offset of 10.
	/// </summary>
	private Vector3 GetTargetInContextMenuPosition()
	{
		Vector3 inMenuPos = Vector3.zero;
		if (contextMenu && GameHelper.IsDesignMode())
		{
			// This code is only necessary when creating the UI, as Unity's editor won't fire
			// the NotifTextBehaviour.OnRectTransformDimensionsChange function when the text is changed
			// so we have to make adjustments at design time to make sure that the exit animation, 
			// which needs to move well out of the boundaries of the parent rectangle, works properly.
			Vector2 parentSizeDelta = UIUtil.GetSizeDelta(contextMenu.gameObject.GetParent());
			Vector2 mainSizeDelta = UIUtil.GetSizeDelta(contextMenu.mainText.gameObject);
			Vector2 subSizeDelta = UIUtil.GetSizeDelta(contextMenu.subText.gameObject);
			float additionalMargin = ((mainSizeDelta.y + subSizeDelta.y) - (parentSizeDelta.y));
			inMenuPos = new Vector3(0.0f, additionalMargin, 0.0f);
		}
		return inMenuPos;
	}

	/// <summary>
	/// One full parent height below the origin, so the menu starts or ends outside its parent. For
	/// example, a parent 120 high gives y of -120.
	/// </summary>
	private Vector3 GetTargetOutContextMenuPosition()
	{
		Vector3 outMenuPos = Vector3.zero;
		if (contextMenu)
		{
			Vector2 parentSizeDelta = UIUtil.GetSizeDelta(contextMenu.gameObject.GetParent());
			outMenuPos = new Vector3(0.0f, -parentSizeDelta.y, 0.0f);
		}
		return outMenuPos;
	}

	/// <summary>
	/// Cancelling the running tweens first stops a pending slide-out from completing and
	/// deactivating the menu in the middle of this slide-in.
	/// </summary>
	private void AnimateInContextMenu()
	{
		RectTransform rectTransform = contextMenu.gameObject.GetComponent<RectTransform>();
		rectTransform.anchoredPosition = GetTargetOutContextMenuPosition();
		LeanTween.cancel(contextMenu.gameObject);
		LeanTween.move(rectTransform, GetTargetInContextMenuPosition(), 0.2f).setEase(LeanTweenType.easeOutBack);
	}

	/// <summary>
	/// The 0.2 second linear slide ends by calling HideContextMenuDisplay, which deactivates the
	/// menu.
	/// </summary>
	private void AnimateOutContextMenu()
	{
		RectTransform rectTransform = contextMenu.gameObject.GetComponent<RectTransform>();
		LeanTween.cancel(contextMenu.gameObject);
		LeanTween.move(rectTransform, GetTargetOutContextMenuPosition(), 0.2f).setEase(LeanTweenType.linear).setOnComplete(HideContextMenuDisplay);
	}

	/// <summary>
	/// Starts the build panel 200 units below its anchor and slides it to zero over 0.2 seconds.
	/// </summary>
	private void AnimateInBuildHUDPanel()
	{
		RectTransform rectTransform = BuildHUDPanel.GetComponent<RectTransform>();
		rectTransform.anchoredPosition = new Vector3(0, -200, 0);
		LeanTween.move(rectTransform, Vector3.zero, 0.2f).setEase(LeanTweenType.easeOutBack);
	}

	/// <summary>
	/// Slides the build panel 200 units down over 0.2 seconds. It does not deactivate the panel.
	/// </summary>
	private void AnimateOutBuildHUDPanel()
	{
		RectTransform rectTransform = BuildHUDPanel.GetComponent<RectTransform>();
		Vector3 toPos = new Vector3(0, -200, 0);
		LeanTween.move(rectTransform, toPos, 0.2f).setEase(LeanTweenType.linear);
	}

	public void UpdateRoadCountText(string text)
	{
		UpdateRoadCountText(text, Color.white);
	}

	/// <summary>
	/// Writes only while the counter is active. The first Text component found among its children
	/// gets both the text and the color.
	/// </summary>
	public void UpdateRoadCountText(string text, Color color)
	{
		if (roadCounter && roadCounter.activeSelf)
		{
			Text roadCountText = roadCounter.GetComponentInChildren<Text>();
			if (roadCountText)
			{
				roadCountText.text = text;
				roadCountText.color = color;
			}
			else
			{
				Debug.LogWarning("Couldn't find Text component on Road text.");
			}
		}
	}

	/// <summary>
	/// Shows the count against the road limit for the keep level from RoadHelper. For example, 3
	/// with a limit of 10 shows 3/10 in white. Ignored while the counter is inactive.
	/// </summary>
	public void SetRoadCount(int count)
	{
		if (roadCounter && roadCounter.activeSelf)
		{
			int maxRoadCount = RoadHelper.instance.GetKeepLevelLimit();
			string text = count + "/" + maxRoadCount;
			UpdateRoadCountText(text);
		}
	}

	/// <summary>
	/// Activates the counter before setting the count, because SetRoadCount ignores an inactive
	/// counter.
	/// </summary>
	public void ShowRoadCounter(int count=0)
	{
		if (roadCounter)
		{
			roadCounter.SetActive(true);
			SetRoadCount(count);
		}
	}

	public void HideRoadCounter()
	{
		if (roadCounter)
		{
			roadCounter.SetActive(false);
		}
	}

	/// <summary>
	/// Rebuilds the four pooled buttons, then gives one to each hero in SwapHero order. Heroes
	/// beyond the fourth get no button, because AddToHeroSwapButtons finds no free slot.
	/// </summary>
	public void ResetHeroSwapButtons()
	{
		CreateHeroSwapButtons();
		List<GameObject> heroes = SwapHero.instance.heroes;
		foreach(GameObject hero in heroes)
		{
			AddToHeroSwapButtons(hero);
		}
	}

	/// <summary>
	/// Rebuilds the defender buttons from scratch, one per unit, each named with an index suffix
	/// and with input turned off. They are not kept in m_heroSwapButtons.
	/// </summary>
	public void CreateDefendersButtons(GameObject[] units)
	{
		if (defendersButtonsGrid == null)
		{
			return;
		}

		GameObjectUtil.DestroyChildren(defendersButtonsGrid.gameObject);

		if (swapButtonPrefab != null)
		{			
			int unitIndex = 0;
			foreach (GameObject unit in units)
			{
				GameObject swapButton = UIUtil.AddChild(defendersButtonsGrid.gameObject, swapButtonPrefab);
				GameObjectUtil.StripCloneFromGameObjectName(swapButton);
				swapButton.name = swapButton.name + "_" + unitIndex;
				unitIndex++;

				HeroSwapButtonBehaviour hsBehaviour = GameObjectUtil.GetComponent<HeroSwapButtonBehaviour>(swapButton, false);
				if (hsBehaviour != null)
				{
					hsBehaviour.hero = unit;
					hsBehaviour.allowInput = false;
				}
			}
		}
	}

	/// <summary>
	/// Always makes exactly four buttons, each hidden until a hero is assigned. In arena mode input
	/// is turned off. Otherwise button i gets the i-th swap hotkey and the i-th ability hotkey when
	/// those arrays are long enough.
	/// </summary>
	private void CreateHeroSwapButtons()
	{
		if (heroSwapButtonsGrid == null)
		{
			return;
		}

		// The list is replaced before the old children are destroyed, so no reference to an old
		// button survives.
		m_heroSwapButtons = new List<GameObject>();
		GameObjectUtil.DestroyChildren(heroSwapButtonsGrid.gameObject);

		if (swapButtonPrefab != null)
		{			
			for (int i = 0; i < 4; i++)
			{
				GameObject swapButton = UIUtil.AddChild(heroSwapButtonsGrid.gameObject, swapButtonPrefab);
				GameObjectUtil.StripCloneFromGameObjectName(swapButton);
				swapButton.name = swapButton.name + "_" + i;

				HeroSwapButtonBehaviour hsBehaviour = GameObjectUtil.GetComponent<HeroSwapButtonBehaviour>(swapButton, false);
				if (hsBehaviour != null)
				{
					if (ArenaHelper.instance.IsArenaMode())
					{
						hsBehaviour.allowInput = false;
					}
					else
					{
						KeyCode[] swapKeyCodes = HeroControls.SwapHeroHotKeys();
						KeyCode[] abilityKeyCodes = HeroControls.AbilityHotKeys();

						if (swapKeyCodes != null && i < swapKeyCodes.Length)
						{
							hsBehaviour.hotKeyOne = swapKeyCodes[i];
						}

						if (abilityKeyCodes != null && i < abilityKeyCodes.Length)
						{
							hsBehaviour.hotKeyTwo = abilityKeyCodes[i];
						}
					}
				}

				swapButton.SetActive(false);
				m_heroSwapButtons.Add(swapButton);
			}
		}
	}

	/// <summary>
	/// Takes the first inactive button that has no hero, activates it and assigns the hero. If all
	/// four are taken, the hero is dropped without notice. The check uses activeInHierarchy, so
	/// while the grid itself is hidden every button reads as inactive and only the hero check
	/// decides.
	/// </summary>
	public void AddToHeroSwapButtons(GameObject hero)
	{
		if (m_heroSwapButtons == null)
		{
			return;
		}

		foreach (GameObject button in m_heroSwapButtons)
		{
			HeroSwapButtonBehaviour hsBehaviour = GameObjectUtil.GetComponent<HeroSwapButtonBehaviour>(button, false);
			if (!button.activeInHierarchy && hsBehaviour != null && hsBehaviour.hero == null)
			{
				button.SetActive(true);
				hsBehaviour.hero = hero;
				break;
			}
		}
	}

	/// <summary>
	/// This and the show and hide methods below do not null-check heroSwapButtonsGrid.
	/// </summary>
	public GameObject GetHeroSwapButtons()
	{
		return heroSwapButtonsGrid.gameObject;
	}

	public void ShowHeroSwapButtons()
	{
		heroSwapButtonsGrid.gameObject.SetActive(true);
	}

	public void HideHeroSwapButtons()
	{
		heroSwapButtonsGrid.gameObject.SetActive(false);
	}

	public void ShowTopBattleBar()
	{
		if (topBattleBar != null)
		{
			topBattleBar.gameObject.SetActive(true);
		}
	}

	public void HideTopBattleBar()
	{
		if (topBattleBar != null)
		{
			topBattleBar.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Each battle-bar method from here on does nothing when topBattleBar is unassigned.
	/// </summary>
	public void UpdateBattleTimer(float timeLeft)
	{
		if (topBattleBar != null)
		{
			topBattleBar.UpdateBattleTimer(timeLeft);
		}
	}

	public void ShowBattleStatusMessage(string key, string msg)
	{
		if (topBattleBar != null)
		{
			topBattleBar.ShowMessage(key, msg);
		}
	}

	public void HideBattleStatusMessage(string key)
	{
		if (topBattleBar != null)
		{
			topBattleBar.HideMessage(key);
		}
	}

	public void ShowPotionDrop(string potionResourceName, int timeLeftToDrop)
	{
		if (topBattleBar != null)
		{
			topBattleBar.ShowPotionDrop(potionResourceName, timeLeftToDrop);
		}
	}

	public void HidePotionDrop()
	{
		if (topBattleBar != null)
		{
			topBattleBar.HidePotionDrop();
		}
	}

	public void ActivateTapTracker()
	{
		if (tapTracker != null)
		{
			tapTracker.enabled = true;
		}
	}

	public void ActivateTapAttackHint()
	{
		if (tapAttackHint != null)
		{
			tapAttackHint.enabled = true;
		}
	}

	/// <summary>
	/// Taps are passed on only while the hint component is enabled.
	/// </summary>
	public void RegisterTapAttackHintTap(Vector2 gesturePosition)
	{
		if (tapAttackHint != null && tapAttackHint.enabled)
		{
			tapAttackHint.RegisterAttackTap(gesturePosition);
		}
	}

	/// <summary>
	/// Sets the flag on SwapHero, then reloads the autopilot speed from local storage.
	/// </summary>
	public void ForceAutoPilot()
	{
		SwapHero.instance.forceAutoPilot = true;
		SwapHero.instance.InitializeAutoPilotSpeedFromLocalStorage();
	}

	public void UpdateAutoPilotButton()
	{
		// Unlike the other top bar forwarders, this one does not null-check topBattleBar.
		topBattleBar.UpdateAutoPilotButton();
	}

	/// <summary>
	/// Runs when PlatformBindings raises UserWillChange while this HUD is enabled. If the scene
	/// loader is showing, it is hidden along with its fixed background image. The battle panel is
	/// then hidden and MonoBehaviourSingletons.destroyAll is set.
	/// </summary>
	public void HideBattleHudDuringXPromo()
	{
		if (UltraLoadManager.instance.sceneLoader != null && UltraLoadManager.instance.sceneLoader.activeInHierarchy == true)
		{
			UltraLoadManager.instance.sceneLoader.SetActive(false);

			if (UltraLoadManager.instance.sceneLoader.GetComponent<SceneLoaderWidget>().fixedBackgroundImage != null)
			{
				UltraLoadManager.instance.sceneLoader.GetComponent<SceneLoaderWidget>().fixedBackgroundImage.gameObject.SetActive(false);
			}
		}

		BattleHUDPanel.SetActive(false);
		MonoBehaviourSingletons.destroyAll = true;
	}
}

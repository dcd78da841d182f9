/*
 * Builds a vertical list of feature shortcut buttons (trial, user events, tournament, cash
 * bundles, gacha boxes, PVP, campaign, city) by instantiating prefabs under layout. Start launches
 * Render, which waits for the quest, user event and tournament managers one after another and adds
 * each of their buttons in turn. It then starts the other sections as separate coroutines that
 * each poll their own manager, so those buttons are appended in whatever order the managers become
 * ready. The trial and tournament panels are kept in fields and reused, while the other buttons
 * are created fresh on each call. Every button passes through AddFeatureButton.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Helpers;
using Jallatro.Utils;

public class AttackDialog : BaseDialog {
	// ****************************************
	// Constants
	// ****************************************
	private const string NAV_ORIGIN = "attackDialog";

	// ****************************************
	// Public Variables
	// ****************************************
	public VerticalLayoutGroup layout;
	/// <summary>
	/// Each Refresh/Add method instantiates one of these prefabs and hands the new object to
	/// AddFeatureButton for parenting.
	/// </summary>
	public GameObject eventItemPrefab;
	public GameObject trialItemPrefab;
	public GameObject tournamentItemPrefab;
	public GameObject campaignItemPrefab;
	public GameObject multiplayerItemPrefab;
	public GameObject cityItemPrefab;
	public GameObject cashBundleItemPrefab;
	/// <summary>
	/// Only cash bundles, gacha boxes, the tournament and user events can be switched off. The PVP,
	/// campaign and city buttons are always added.
	/// </summary>
	public bool disableCashBundleButtons;
	public bool disableGachaBoxButtons;
	public bool disableTournamentButton;
	public bool disableUserEventButtons;

	// ****************************************
	// Private Variables
	// ****************************************
	private TrialPanel m_trialPanel;
	/// <summary>
	/// Created on first access through userTournamentPanel and destroyed by
	/// DisableUserTournamentButton.
	/// </summary>
	private UserTournamentPanel m_userTournamentPanel;

	// ****************************************
	// Accessors and Mutators
	// ****************************************
	public TrialPanel trialPanel {
		get {
			return m_trialPanel;
		}
	}

	/// <summary>
	/// Unity's overloaded null check treats a destroyed component as null. After
	/// DisableUserTournamentButton has destroyed the panel, the next access therefore instantiates
	/// and attaches a new one.
	/// </summary>
	public UserTournamentPanel userTournamentPanel {
		get {
			if (m_userTournamentPanel == null) {
				m_userTournamentPanel = GameObject.Instantiate(tournamentItemPrefab).GetComponent<UserTournamentPanel>();
				AddFeatureButton(m_userTournamentPanel.gameObject);
			}
			return m_userTournamentPanel;
		}
	}

	// ****************************************
	// Public Methods
	// ****************************************
	public override void OnUnstack(bool refreshDialog = false) {
		base.OnUnstack(refreshDialog);
	}

	protected override void Start() {
		base.Start();

		// Render runs once per Start. Later updates come from calling the public Refresh methods
		// directly.
		StartCoroutine(Render());
	}

	private IEnumerator Render() {
		// Kick off these async calls first since they take time until actually rendered
		StartCoroutine(OnIAPManagerInitialized());
		// The IAP wait runs in parallel with everything below. The frame yield only gives it a
		// chance to start before the sequential waits begin.
		yield return new WaitForEndOfFrame(); // let's not rely on this to kick off

		// ---------------------------------
		// Trial
		// ---------------------------------
		while (MonoBehaviourSingleton<QuestManager>.instance.initialized == false) {
			// Everything below is held back until QuestManager reports initialized. The quest,
			// user event and tournament waits are sequential, so a manager that never initializes
			// blocks every later section.
			yield return new WaitForEndOfFrame();
		}
		// RefreshTrialButton checks QuestManager again itself, so it is also safe to call outside
		// this coroutine.
		RefreshTrialButton();

		// ---------------------------------
		// User Events
		// ---------------------------------
		yield return new WaitForEndOfFrame();
		while (MonoBehaviourSingleton<UserEventManager>.instance.initialized == false) {
			yield return new WaitForEndOfFrame();
		}
		RefreshUserEventButtons();

		// ---------------------------------
		// User Tournament
		// ---------------------------------
		yield return new WaitForEndOfFrame();
		// Unlike the earlier sections, this loop polls every 0.1 seconds instead of every frame.
		while (MonoBehaviourSingleton<UserTournamentManager>.instance.initialized == false) {
			yield return new WaitForSeconds(0.1f); // If we wait for frame then hang for quality changes there is an infinite loop
		}
		RefreshUserTournamentButton();

		// ---------------------------------
		// Multiplayer Progress
		// ---------------------------------
		yield return new WaitForEndOfFrame();
		// From here on, each section runs as its own coroutine. Render does not wait for them, so
		// these buttons can appear in any order relative to each other and to the cash bundle
		// buttons.
		StartCoroutine(OnMultiplayerProgressInitialized());

		// ---------------------------------
		// Campaign Progress
		// ---------------------------------
		yield return new WaitForEndOfFrame();
		StartCoroutine(OnCampaignProgressInitialized());

		// ---------------------------------
		// City Progress
		// ---------------------------------
		yield return new WaitForEndOfFrame();
		StartCoroutine(OnCityProgressInitialized());

		// ---------------------------------
		// Gacha Boxes
		// ---------------------------------
		yield return new WaitForEndOfFrame();
		StartCoroutine(OnGachaBoxManagerInitialized());
	}

	private IEnumerator OnGachaBoxManagerInitialized() {
		while (MonoBehaviourSingleton<GachaBoxManager>.instance.initialized == false) {
			yield return new WaitForSeconds(0.1f);
		}

		RefreshGachaBoxButtons();
	}

	private IEnumerator OnIAPManagerInitialized() {
		while (MonoBehaviourSingleton<IAPManager>.instance.initialized == false) {
			yield return new WaitForSeconds(0.1f);
		}
		RefreshCashBundleButtons();
	}

	private IEnumerator OnMultiplayerProgressInitialized() {
		while (MonoBehaviourSingleton<UserManager>.instance.initialized == false) {
			yield return new WaitForSeconds(0.1f);
		}
		RefreshPVPProgressButton();
	}

	private IEnumerator OnCampaignProgressInitialized() {
		while (MonoBehaviourSingleton<CampaignManager>.instance.initialized == false) {
			yield return new WaitForSeconds(0.1f);
		}
		RefreshCampaignProgressButton();
	}

	private IEnumerator OnCityProgressInitialized() {
		// The city section has no initialized flag to check. It waits until the grid manager
		// exists and its items list has been assigned.
		while (GridSystemManager.instance == null || GridSystemManager.instance.items == null) {
			yield return new WaitForSeconds(0.1f);
		}
		RefreshCityProgressButton();
	}

	/// <summary>
	/// Appends one button for each active bundle whose hudIconPriority is above zero, in
	/// activeBundles order. The priority only filters; it does not sort. Buttons added earlier are
	/// not removed.
	/// </summary>
	public void RefreshCashBundleButtons () {
		if (disableCashBundleButtons == false) {
			List<IAPConfig> iapConfigs = MonoBehaviourSingleton<IAPManager>.instance.activeBundles;
			foreach(IAPConfig iapConfig in iapConfigs) {
				if (iapConfig.hudIconPriority > 0) {
					AddCashBundleButton(iapConfig);
				}
			}
		}
	}

	public void AddCashBundleButton(IAPConfig bundleConfig) {
		// A bundle with no matching shop item is skipped without creating any object.
		ShopItemConfig shopItemConfig = ShopHelper.instance.GetShopItemConfigFromIAPConfig(bundleConfig);
		if (shopItemConfig == null) {
			return;
		}

		GameObject buttonGO = GameObject.Instantiate(cashBundleItemPrefab) as GameObject;
		if (buttonGO != null) {
			AddFeatureButton(buttonGO);
			ShopGridItem cashBundleItem = buttonGO.GetComponent<ShopGridItem>();
			if (cashBundleItem != null) {
				// These flags are set before Populate so that Populate sees them.
				cashBundleItem.preventShimmer = true;
				cashBundleItem.preventYellowDot = true;
				cashBundleItem.Populate(shopItemConfig);
			}
		}
	}

	// ------------------------------
	// Gacha Box Buttons
	// ------------------------------
	public void RefreshGachaBoxButtons () {
		if (disableGachaBoxButtons == false) {
			// Gacha boxes reuse the cash bundle prefab and its ShopGridItem, with the same shimmer
			// and yellow-dot suppression.
			List<ShopItemConfig> gachaBoxShopItems = ShopHelper.instance.GetVisibleGachaBoxes();
			for(int i = 0; i < gachaBoxShopItems.Count; i++) {
				GameObject buttonGO = GameObject.Instantiate(cashBundleItemPrefab) as GameObject;
				if (buttonGO != null) {
					AddFeatureButton(buttonGO);
					ShopGridItem cashBundleItem = buttonGO.GetComponent<ShopGridItem>();
					if (cashBundleItem != null) {
						cashBundleItem.preventShimmer = true;
						cashBundleItem.preventYellowDot = true;
						cashBundleItem.Populate(gachaBoxShopItems[i]);
					}
				}
			}
		}
	}

	// ------------------------------
	// PVP
	// ------------------------------
	public void RefreshPVPProgressButton() {
		// The PVP button is added even while PVP is locked, and the lock state goes to the panel.
		// The red dot needs both an unlocked PVP and full PVPEnergy.
		GameObject pvpGO = Instantiate(multiplayerItemPrefab);
		if (pvpGO) {
			bool isPVPUnlocked = PVPHelper.instance.IsPVPUnlocked(null);
			bool shouldShowDot = false;

			shouldShowDot = EnergyHelper.instance.IsFull("PVPEnergy");

			AddFeatureButton(pvpGO);
			PVPPanel pvpPanel = pvpGO.GetComponent<PVPPanel>();
			if (pvpPanel != null) {
				pvpPanel.Populate(isPVPUnlocked);
			}

			if (shouldShowDot && isPVPUnlocked) {
				AddRedDotToButton(pvpGO);
			}
		}
	}

	// ------------------------------
	// PVE
	// ------------------------------
	public void RefreshCampaignProgressButton() {
		// The campaign button always shows the "campaign_default" campaign. It gets a red dot when
		// PVEEnergy is full.
		GameObject go = GameObject.Instantiate(campaignItemPrefab);
		if (go) {
			AddFeatureButton(go);

			bool shouldShowDot = false;

			shouldShowDot = EnergyHelper.instance.IsFull("PVEEnergy");

			CampaignProgressPanel campaignProgressPanel = go.GetComponent<CampaignProgressPanel>();
			if (campaignProgressPanel != null) {
				campaignProgressPanel.Populate("campaign_default");
			}

			if (shouldShowDot) {
				AddRedDotToButton(go);
			}
		}
	}

	// ------------------------------
	// City
	// ------------------------------
	public void RefreshCityProgressButton() {
		GameObject go = GameObject.Instantiate(cityItemPrefab);
		if (go) {
			AddFeatureButton(go);
			CityProgressPanel cityProgressPanel = go.GetComponent<CityProgressPanel>();
			if (cityProgressPanel != null) {
				cityProgressPanel.Populate();
			}
		}
	}

	// ------------------------------
	// User Events
	// ------------------------------
	public void RefreshUserEventButtons() {
		// Clear existing buttons to prevent duplicates
		if (layout) {
			// Passing true also finds inactive panels. Unity defers Destroy until the end of the
			// frame, but the new panels are separate objects, so this method can be called again
			// without keeping old event buttons.
			UserEventPanel[] userEventPanels = layout.gameObject.GetComponentsInChildren<UserEventPanel>(true);
			foreach(UserEventPanel userEventPanel in userEventPanels) {
				Destroy(userEventPanel.gameObject);
			}
		}

		if (disableUserEventButtons == false) {
			List<UserEventScheduleConfig> scheduleConfigs = UserEventHelper.instance.GetActiveScheduleConfigs();
			if (scheduleConfigs != null) {
				foreach(UserEventScheduleConfig scheduleConfig in scheduleConfigs) {
					UserEventTemplateConfig templateConfig = UserEventHelper.instance.GetTemplateConfig(scheduleConfig.templateName);
					// An event is skipped when its template cannot be found or when the template
					// sets disableAttackDialogShortcut.
					if (templateConfig != null && templateConfig.disableAttackDialogShortcut == false) {
						AddUserEventButton(scheduleConfig);
					}
				}
			}
		}
	}

	public void AddUserEventButton(UserEventScheduleConfig scheduleConfig) {
		// The template is looked up again so this method also works when called directly, outside
		// RefreshUserEventButtons.
		UserEventTemplateConfig templateConfig = UserEventHelper.instance.GetTemplateConfig(scheduleConfig.templateName);
		if (templateConfig != null) {
			GameObject go = GameObject.Instantiate(eventItemPrefab);
			if (go) {
				// User event buttons, like the trial button, are added with a shimmer.
				AddFeatureButton(go, true);
				UserEventPanel userEventPanel = go.GetComponent<UserEventPanel>();
				if (userEventPanel != null) {
					userEventPanel.Populate(scheduleConfig, "city");

					string energyType = null;
					// Event types not listed leave energyType null, so they never get a dot. For
					// example, a PVPArena event whose PVPArenaEnergy is full gets a red dot.
					switch (templateConfig.type) {
					case UserEventType.Campaign:
						energyType = CampaignHelper.instance.GetEnergyType(templateConfig.campaignName);
						break;

					case UserEventType.PVP:
						energyType = "PVPEnergy";
						break;

					case UserEventType.PVPArena:
						energyType = "PVPArenaEnergy";
						break;
					}

					bool isEnergyFull = !string.IsNullOrEmpty(energyType) ? EnergyHelper.instance.IsFull(energyType) : false;
					if (isEnergyFull) {
						AddRedDotToButton(go);
					}
				}
			}
		}
	}

	private void AddRedDotToButton(GameObject buttonParent) {
		// The dot goes on the first Button found under the object, which may be the root itself.
		Button button = buttonParent.GetComponentInChildren<Button>();
		if (button != null) {
			UIUtil.SetNotificationDotVisibility(button.gameObject, true);
		}
	}

	// ------------------------------
	// User trials
	// ------------------------------

	/* RefreshTrialButton
	 * - rebuilds the trial button to reflect any changes to trial progress
	 */
	public void RefreshTrialButton() {
		// Only the first active trial is shown. The button is destroyed if the manager is not
		// initialized, if the list is null or empty, or if its first entry is null.
		if (MonoBehaviourSingleton<QuestManager>.instance.initialized) {
			List<TrialConfig> trialConfigs = TrialHelper.instance.GetActiveTrials();

			// Only show a single trial config
			if (trialConfigs != null && trialConfigs.Count > 0) {
				TrialConfig trialConfig = trialConfigs[0];
				if (trialConfig != null) {
					EnableTrialButton(trialConfig);
				} else {
					DestroyTrialButton();
				}
			} else {
				DestroyTrialButton();
			}
		} else {
			DestroyTrialButton();
		}
	}

	/* EnableTrialButton
	 * - inits and shows a trial button
	 */
	private void EnableTrialButton(TrialConfig trialConfig) {
		// The panel is instantiated once and then repopulated on each refresh. Once it has been
		// destroyed, Unity's null check makes this branch create a new one.
		if (m_trialPanel == null) {
			m_trialPanel = GameObject.Instantiate(trialItemPrefab).GetComponent<TrialPanel>();
			AddFeatureButton(m_trialPanel.gameObject, true);
		}

		m_trialPanel.Populate(trialConfig, NAV_ORIGIN);
		m_trialPanel.gameObject.SetActive(true);
	}

	/* DestroyTrialButton
	 * - destroys a trial button
	 */
	private void DestroyTrialButton() {
		if (m_trialPanel != null) {
			// The field keeps its value, but Unity reports the destroyed component as null, and
			// EnableTrialButton relies on that.
			GameObject.Destroy(m_trialPanel.gameObject);
		}
	}

	// ------------------------------
	// User tournaments
	// ------------------------------
	public void RefreshUserTournamentButton() {
		// When the tournament button is disabled, any panel that already exists is left untouched.
		if (disableTournamentButton == false) {
			UserTournamentModel user_tournament_model = UserTournamentHelper.instance.GetCurrentUserTournament();
			// The button needs both a current tournament and PVP being unlocked.
			if (user_tournament_model != null && PVPHelper.instance.IsPVPUnlocked(null)) {
				EnableUserTournamentButton();
			} else {
				DisableUserTournamentButton();
			}
		}
	}

	/* EnableUserTournamentButton
	 * - inits and shows tournament button
	 */
	private void EnableUserTournamentButton() {
		// The first read of userTournamentPanel instantiates and attaches the panel if there is
		// none yet.
		userTournamentPanel.Populate(NAV_ORIGIN);
		userTournamentPanel.gameObject.SetActive(true);
	}

	/* DisableUserTournamentButton
	 * - destroys tournament button
	 */
	private void DisableUserTournamentButton() {
		if (m_userTournamentPanel != null) {
			GameObject.Destroy(m_userTournamentPanel.gameObject);
		}
	}

	// ------------------------------
	// Utilities
	// ------------------------------
	public void AddFeatureButton(GameObject go, bool addShimmer = false) {
		if (addShimmer) {
			Button button = go.GetComponentInChildren<Button>();
			if (button != null) {
				// The shimmer goes on the first Button under the object, not on the object passed
				// in.
				button.gameObject.GetOrCreateComponent<ButtonShimmer>();
			}
		}
		// Every feature button is parented under layout here, so the list order is the order in
		// which these calls happen.
		layout.gameObject.AttachChild(go, false);
	}
}

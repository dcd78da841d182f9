/*
 * Drives a pre-battle dialog that shows the player's squad against either a PVP opponent or a
 * campaign level's enemy squad, lists the rewards, and spends energy to start the fight. On the
 * campaign path, PopulateCampaignLevel (or its clamping wrappers) stores the name, level and star
 * difficulty, sets up the star tabs, fills the rewards and trims the enemy units to the deck size
 * before filling each grid in its own coroutine. On the PVP path, PopulatePVP reads the gold
 * refresh cost and calls GetOpponent, whose transaction result is parsed into a PVPOpponentModel
 * and shown by PopulateOpponent. Accepting buys energy, and for a campaign stacks
 * ArmyVersusArmyDialog and starts the level; the transaction result becomes the new battle
 * manifest. The m_campaign fields, m_isPVP and m_currentOpponent are shared state read by the
 * accept, tab and back handlers.
 */
using Newtonsoft.Json;
using Parse;
using System;
using System.Collections;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ArmyVersusArmyBattleSelectDialog : BaseDialog {
	public GridLayoutGroup attackerGrid;
	public GridLayoutGroup defenderGrid;
	public GameObject unitGridItemPrefab;
	public Image pvpStar;
	public Image pveStar;
	public Image pveStarEmpty;
	public EnergyBarBehaviour energyBar;
	public GameObject leftFirePFX;
	public GameObject rightFirePFX;
	public GameObject campaignStarButtons;
	public TabButtonBehaviour oneStarButton;
	public TabButtonBehaviour twoStarButton;
	public TabButtonBehaviour threeStarButton;
	public Text nameText;
	public GameObject tierPanel;
	public Text tierText;
	public Button tierRewardsButton;
	public GameObject rewardPanel;
	public LayoutGroup rewardLayout;
	public GameObject rewardGridItemPrefab;
	public GameObject nextPanel;
	public GameObject nextCostPanel;
	public Text nextCostLabel;
	public GameObject attackersPanel;
	public GameObject defendersPanel;
	public GameObject versusContainer;

	/// <summary>
	/// Set by PopulateOpponent even when the opponent is incomplete; OnAcceptButtonClick needs it
	/// and its userInfo before a PVP fight, and GetOpponentName reads it.
	/// </summary>
	private PVPOpponentModel m_currentOpponent;
	private bool m_isPVP;
	private string m_campaignName;
	private int m_campaignLevel;
	/// <summary>
	/// Starts at 1. PopulateDefaultCampaignLevel clamps it to 1..3 and the tab handlers pass 1, 2
	/// or 3; ToggleTabButtons treats any value other than 1 or 2 as three stars.
	/// </summary>
	private int m_campaignStars = 1;
	private Dictionary<string, int> m_campaignResourceRewards;
	private List<LootModel> m_campaignLoots;
	/// <summary>
	/// Gold price of a new PVP opponent taken from the tier config; it stays 0 when no config is
	/// found, which makes refreshing free.
	/// </summary>
	private int m_refreshCost;
	/// <summary>
	/// Copied in Awake from the city controller's cityLoaded flag; when false, unit panels appear
	/// in place without sliding and the versus container is shown at once.
	/// </summary>
	private bool m_animatePanelsIn;
	/// <summary>
	/// Coroutine handles are kept so a restart can stop the previous run, otherwise two coroutines
	/// could fill the same grid and duplicate its items.
	/// </summary>
	private IEnumerator m_attackerSquadCoroutine;
	private IEnumerator m_defenderSquadCoroutine;
	/// <summary>
	/// Player units come from ItemUtil.GetBrawlUnits in Start; enemy units are filled only on the
	/// campaign path and are passed on to ArmyVersusArmyDialog.
	/// </summary>
	private List<UnitItemModel> m_playerUnits;
	private List<UnitItemModel> m_enemyUnits;

	public bool forceBackButtonToLoadCampaignDialog { get; set; }

	/// <summary>
	/// The versus container and both unit panels start hidden; AnimateUnitPanel and PulseVersus
	/// turn them back on once the squads are populated.
	/// </summary>
	protected override void Awake() {
		base.Awake();

		// Hide the versus container until we can all animation it
		UserCitySceneController cityController = GameHelper.GetSceneController() as UserCitySceneController;
		if (cityController) {
			m_animatePanelsIn = cityController.cityLoaded;
		}
		if (versusContainer) {
			versusContainer.SetActive(false);
		}
		if (attackersPanel) {
			attackersPanel.SetActive(false);
		}
		if (defendersPanel) {
			defendersPanel.SetActive(false);
		}
	}

	protected override void Start() {
		base.Start();

		// Get the player's units only
		m_playerUnits = ItemUtil.GetBrawlUnits();
	}

	private void HideFires() {
		if (leftFirePFX) {
			leftFirePFX.gameObject.SetActive(false);
		}
		if (rightFirePFX) {
			rightFirePFX.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Returning from a stacked dialog re-enables input; when a refresh is requested only the
	/// player's squad is rebuilt, not the defenders.
	/// </summary>
	public override void OnUnstack(bool refreshDialog) {
		base.OnUnstack(refreshDialog);

		// Reenable Selectable components
		ReenableSelectableComponents();

		if (refreshDialog) {
			StartAttackerSquadCoroutine();
		}
	}

	/// <summary>
	/// The condition lets any campaign fight through but requires a PVP opponent with user info.
	/// PVP always costs 1 PVPEnergy, while campaigns ask CampaignHelper for the energy type and
	/// cost. Input is disabled before the purchase and re-enabled only by the cancel callback.
	/// </summary>
	public override void OnAcceptButtonClick() {
		// Don't let the player start a PVP battle against someone who has no keep or other info
		if (!m_isPVP || (m_isPVP && (m_currentOpponent != null && m_currentOpponent.userInfo != null))) {
			string energyType = m_isPVP ? "PVPEnergy" : CampaignHelper.instance.GetEnergyType(m_campaignName);
			int energyCost = m_isPVP ? 1 : CampaignHelper.instance.GetEnergyCost(m_campaignName);

			DisableAllSelectableComponents(true, false);
			PurchaseHelper.PurchaseWithEnergy(energyType, energyCost, OnPurchaseWithEnergySuccess, OnPurchaseWithEnergyCancel);
		}
	}

	/// <summary>
	/// For a campaign, the battle dialog is stacked with both unit lists and the current star
	/// choice, then the level is started with the rewards cached by PopulateCampaignRewards;
	/// StartCampaignResult receives the outcome.
	/// </summary>
	private void OnPurchaseWithEnergySuccess() {
		// Start different transactions depending on the fight
		if (m_isPVP) {
			Debug.LogWarning("Not yet supported!");
		} else {
			ArmyVersusArmyDialog armyVersusArmyDialog = DialogManager.instance.StackDialog<ArmyVersusArmyDialog>();
			armyVersusArmyDialog.Populate(m_campaignName, m_campaignLevel, m_campaignStars, m_playerUnits, m_enemyUnits);

			MonoBehaviourSingleton<AssaultTransitionManager>.instance.StartNonAssaultCampaignLevel(m_campaignName, m_campaignLevel, m_campaignStars, m_campaignResourceRewards, m_campaignLoots, StartCampaignResult);
		}
	}

	/// <summary>
	/// Acts only when the result data is a dictionary holding a ParseObject under "battle";
	/// anything else is ignored. The new manifest reuses availableResources from the current
	/// manifest, so it must be read before the manifest is replaced on the next step.
	/// </summary>
	private void StartCampaignResult(Jallatro.Data.Transactions.TransactionResult result) {
		Dictionary<string, object> data = result.data as Dictionary<string, object>;
		if (data != null) {
			if (data.ContainsKey("battle")) {
				ParseObject battleObject = data["battle"] as ParseObject;
				if (battleObject != null) {
					// Create the battle manifest
					UserCampaignBattleModel battleModel = new UserCampaignBattleModel(battleObject);
					BattleManifest battleManifest = BattleManifestFactory.CreateCampaign(battleModel, MonoBehaviourSingleton<UserManager>.instance.battleManifest.availableResources);

					MonoBehaviourSingleton<UserManager>.instance.battleManifest = battleManifest;
					MonoBehaviourSingleton<SessionManager>.instance.PlayEnds("Start Battle");
				}
			}
		}
	}

	private void OnPurchaseWithEnergyCancel() {
		ReenableSelectableComponents();
	}

	public void OnTierRewardsButtonClick() {
		DialogManager.instance.StackDialog<PVPTierRewardsDialog>();
	}

	/// <summary>
	/// The three star tabs all route to ChangeDifficulty with their fixed star count.
	/// </summary>
	public void OnOneStarTabButtonClick() {
		ChangeDifficulty(1);
	}

	public void OnTwoStarTabButtonClick() {
		ChangeDifficulty(2);
	}

	public void OnThreeStarTabButtonClick() {
		ChangeDifficulty(3);
	}

	/// <summary>
	/// Clicking the already selected tab does nothing. Otherwise the whole level is repopulated:
	/// for example, on 1 star, clicking the three-star tab sets 3, highlights that tab, then
	/// reloads the name, rewards and enemy squad for 3 stars.
	/// </summary>
	private void ChangeDifficulty(int newStars) {
		if (m_campaignStars != newStars) {
			m_campaignStars = newStars;
			ToggleTabButtons();

			// Let's assume the campaign was already set when this was called with a \campaignName that isn't empty
			if (!string.IsNullOrEmpty(m_campaignName)) {
				PopulateDefaultCampaignLevel(m_campaignName, m_campaignLevel, m_campaignStars);
			}
		}
	}

	/// <summary>
	/// Exactly one present tab ends up selected; any missing tab reference is skipped.
	/// </summary>
	private void ToggleTabButtons() {
		TabButtonBehaviour selectedTabButton = null;
		if (m_campaignStars == 1) {
			selectedTabButton = oneStarButton;
		} else if (m_campaignStars == 2) {
			selectedTabButton = twoStarButton;
		} else {
			selectedTabButton = threeStarButton;
		}

		if (oneStarButton) {
			oneStarButton.selected = (oneStarButton == selectedTabButton);
		}
		if (twoStarButton) {
			twoStarButton.selected = (twoStarButton == selectedTabButton);
		}
		if (threeStarButton) {
			threeStarButton.selected = (threeStarButton == selectedTabButton);
		}
	}

	/// <summary>
	/// With a positive cost, an analytics event is logged and the new opponent is requested only
	/// from the purchase callback; with a zero cost it is requested directly and nothing is logged.
	/// </summary>
	public void OnNewOpponentButtonClick() {
		if (m_refreshCost > 0) {
			Dictionary<string, int> cost = new Dictionary<string, int>() {
				{ "Gold", m_refreshCost },
			};
			AnalyticsHelper.TrackEconomyEventStart("Select New Opponent", "Battle Dialog", "Select new PVP opponent", null, string.Empty);

			PurchaseHelper.Purchase(cost, () => { GetOpponent(true); });
		} else {
			GetOpponent(true);
		}
	}

	/// <summary>
	/// When forced, a campaign linked to a user event closes this dialog and stacks that event's
	/// level select with "city"; any other case, including an empty campaign name, shows the
	/// default campaign dialog. Otherwise the normal Back behaviour is used.
	/// </summary>
	public override void OnBackButtonClick() {
		// Hide the FX in case they exist
		HideFires();

		if (forceBackButtonToLoadCampaignDialog) {
			// Determine if we're still in user event campaign
			CampaignConfig campaignConfig = !string.IsNullOrEmpty(m_campaignName) ? CampaignHelper.instance.GetCampaignConfig(m_campaignName) : null;
			if (campaignConfig != null && !string.IsNullOrEmpty(campaignConfig.userEventName)) {
				Close();

				CampaignUserEventLevelSelectDialog dialog = DialogManager.instance.StackDialog<CampaignUserEventLevelSelectDialog>();
				if (dialog) {
					dialog.Populate(UserEventHelper.instance.GetActiveScheduleConfigByTemplateName(campaignConfig.userEventName), "city");
				}
			} else {
				// Go back to the default campaign dialog
				CampaignDialog dialog = DialogManager.instance.DisplayDialog<CampaignDialog>();
				if (dialog) {
					dialog.Populate("campaign_default");
				}
			}
		} else {
			Back();
		}
	}

	#region Populate
	/// <summary>
	/// m_isPVP is set first because RefreshNextPanel and OnAcceptButtonClick branch on it. The cost
	/// label is written only for a positive cost, and its panel is hidden otherwise.
	/// </summary>
	public void PopulatePVP() {
		m_isPVP = true;
		if (energyBar) {
			energyBar.Populate("PVPEnergy");
		}
		if (campaignStarButtons) {
			campaignStarButtons.SetActive(false);
		}

		PVPTierConfig tierConfig = PVPHelper.instance.GetTierConfig(PVPHelper.instance.GetTier());
		if (tierConfig != null) {
			m_refreshCost = tierConfig.refreshCost;
		}
		if (m_refreshCost > 0) {
			nextCostLabel.text = StringUtil.AddCommasAtThousands(m_refreshCost);
		}
		if (nextCostPanel) {
			nextCostPanel.gameObject.SetActive(m_refreshCost > 0);
		}

		StartAttackerSquadCoroutine();
		GetOpponent();
	}

	/// <summary>
	/// Stops any running attacker coroutine before starting a new one, so only the latest
	/// PopulateSquadUnits fills the attacker grid.
	/// </summary>
	private void StartAttackerSquadCoroutine() {
		if (m_attackerSquadCoroutine != null) {
			StopCoroutine(m_attackerSquadCoroutine);
			m_attackerSquadCoroutine = null;
		}

		m_attackerSquadCoroutine = PopulateSquadUnits();
		StartCoroutine(m_attackerSquadCoroutine);
	}

	/// <summary>
	/// Same restart rule for the defender grid, with the given models captured by the new
	/// coroutine.
	/// </summary>
	private void StartDefenderSquadCoroutine(List<UnitItemModel> defenderModels) {
		if (m_defenderSquadCoroutine != null) {
			StopCoroutine(m_defenderSquadCoroutine);
			m_defenderSquadCoroutine = null;
		}

		m_defenderSquadCoroutine = PopulateDefenderUnits(defenderModels);
		StartCoroutine(m_defenderSquadCoroutine);
	}

	/// <summary>
	/// Opens the level one star above what was earned: 0 earned opens 1 star, 1 opens 2, and 3
	/// gives 4, which the clamp turns back into 3.
	/// </summary>
	public void PopulateCampaignLevelForNextDifficulty(string campaignName, int campaignLevel) {
		int starsEarned = CampaignHelper.instance.GetStarsEarnedOnLevel(campaignName, campaignLevel);
		PopulateDefaultCampaignLevel(campaignName, campaignLevel, starsEarned + 1);
	}

	public void PopulateDefaultCampaignLevel(string campaignName, int campaignLevel, int campaignStars) {
		campaignStars = Mathf.Clamp(campaignStars, 1, 3);
		PopulateCampaignLevel(campaignName, campaignLevel, campaignStars);
	}

	/// <summary>
	/// Stores the campaign fields before anything else, since PopulateCampaignRewards, the tab
	/// handlers and the accept handler all read them. The PVP tier panel and rewards button are
	/// hidden. If no campaign config is found, only the next panel is refreshed.
	/// </summary>
	public void PopulateCampaignLevel(string campaignName, int campaignLevel, int campaignStars) {
		m_campaignName = campaignName;
		m_campaignLevel = campaignLevel;
		m_campaignStars = campaignStars;

		if (tierPanel) {
			tierPanel.SetActive(false);
		}
		if (tierRewardsButton) {
			tierRewardsButton.gameObject.SetActive(false);
		}

		CampaignConfig campaignConfig = CampaignHelper.instance.GetCampaignConfig(m_campaignName);
		if (campaignConfig != null) {
			if (nameText) {
				nameText.text = CampaignHelper.instance.GetCampaignLevelDisplayName(m_campaignName, m_campaignLevel, m_campaignStars);
				nameText.gameObject.SetActive(true);
			}
			if (energyBar) {
				energyBar.Populate(campaignConfig.energyType);
			}

			// Star tabs are hidden for user event campaigns. With no stars earned the tabs are
			// hidden and the left fire shown; otherwise the two-star tab is always unlocked and
			// the three-star tab unlocks at 2 stars earned, so with 1 earned only the third tab is
			// locked.
			bool isUserEventCampaign = !string.IsNullOrEmpty(campaignConfig.userEventName);
			int starsEarned = CampaignHelper.instance.GetStarsEarnedOnLevel(m_campaignName, m_campaignLevel);
			if (campaignStarButtons) {
				if (isUserEventCampaign) {
					// Hide for user event campaign
					if (campaignStarButtons) {
						campaignStarButtons.SetActive(false);
					}
				} else {
					if (starsEarned < 1) {
						// The user can't go higher than 1
						leftFirePFX.SetActive(true);
		
						campaignStarButtons.SetActive(false);
					} else {
						leftFirePFX.SetActive(false);

						campaignStarButtons.SetActive(true);
						if (twoStarButton) {
							twoStarButton.interactable = starsEarned >= 1;
							twoStarButton.locked = !twoStarButton.interactable;
						}
						if (threeStarButton) {
							threeStarButton.interactable = starsEarned >= 2;
							threeStarButton.locked = !threeStarButton.interactable;
						}
						// Marks the tab matching m_campaignStars once the locked states are set.
						ToggleTabButtons();
					}
				}
			}

			StartAttackerSquadCoroutine();
			PopulateCampaignRewards();

			// Only unit items are kept, sorted by UnitItemModel's own ordering, then cut to the
			// deck size: 8 units with a deck size of 5 keeps the first 5, while 3 units keeps all
			// 3, so GetRange never exceeds the list.
			ItemModelList squadModel = CampaignHelper.instance.GetCampaignLevelItems(m_campaignName, m_campaignLevel, m_campaignStars, true);
			if (squadModel != null) {
				m_enemyUnits = ItemUtil.FilterItemsOfType<UnitItemModel>(squadModel);
				m_enemyUnits.Sort();
				m_enemyUnits = m_enemyUnits.GetRange(0, Mathf.Min(ArmyVersusArmyHelper.instance.GetDeckSize(), m_enemyUnits.Count));

				StartDefenderSquadCoroutine(m_enemyUnits);
			} else {
				// A missing level closes the current dialog and shows an alert naming the level
				// key that was looked up.
				DialogManager.instance.CloseCurrentDialog();
				DialogHelper.DisplayAlert("No Level Found", "We don't have a level called campaign_level/" + m_campaignName + "_level_" + m_campaignLevel, null);
			}
		}

		// In campaign mode this hides the next-opponent panel.
		RefreshNextPanel();
	}

	/// <summary>
	/// Could potentially be called by DialogHelper since we want to start campaigns from everywhere
	/// </summary>
	private void PopulateCampaignRewards() {
		// Use the user's campaign or look up the default
		bool hasCompletedCampaign = CampaignHelper.instance.HasCompletedLevel(m_campaignName, m_campaignLevel, m_campaignStars);
		// Both lookups receive whether this level has already been completed at this star count.
		// The results are cached because the accept path passes them to
		// StartNonAssaultCampaignLevel. The loot label is the loot count as text, or null when
		// there is none, so no loot tile is added.
		m_campaignResourceRewards = CampaignHelper.instance.GetCampaignLevelResourceRewards(m_campaignName, m_campaignLevel, m_campaignStars, hasCompletedCampaign);
		m_campaignLoots = CampaignHelper.instance.GetCampaignLevelLoots(m_campaignName, m_campaignLevel, m_campaignStars, hasCompletedCampaign);

		string lootLabel = m_campaignLoots != null && m_campaignLoots.Count > 0 ? m_campaignLoots.Count.ToString() : null;
		PopulateRewards(m_campaignResourceRewards, lootLabel, null, null);
	}

	/// <summary>
	/// The panel is always activated. Without animation the versus container is shown at once. With
	/// it, the panel is moved 700 units sideways and tweened back after a 0.5 s delay over 0.3 s:
	/// an anchored x of 0 from the left starts at -700 and ends at 0. Earlier tweens on the panel
	/// are cancelled first so they don't compete.
	/// </summary>
	private void AnimateUnitPanel(GameObject panel, bool fromLeft) {
		panel.SetActive(true);

		// Check if we need to animate
		if (!m_animatePanelsIn) {
			versusContainer.SetActive(true);
			return;
		}

		// Tween in from the side
		RectTransform rectTransform = panel.GetComponent<RectTransform>();
		Vector2 startPosition = rectTransform.anchoredPosition;
		float xOffset = 700f;
		if (fromLeft) {
			xOffset *= -1;
		}

		// Get new starting position
		Vector2 newStartPosition = new Vector2(startPosition.x + xOffset, startPosition.y);
		rectTransform.anchoredPosition = newStartPosition;

		LeanTween.cancel(rectTransform.gameObject);
		LTDescr tween = LeanTween.move(rectTransform, startPosition, 0.3f).setDelay(0.5f);

		// Only the left (attacker) panel triggers the versus pulse, so it plays once per attacker
		// fill.
		if (fromLeft) {
			tween.onComplete = PulseVersus;
		}
	}

	/// <summary>
	/// Scales the container up to 1.5 times its current scale over 0.1 s, then back over 0.1 s; the
	/// second tween is delayed by 0.1 s so the two run in sequence, for example 1 to 1.5 to 1.
	/// </summary>
	private void PulseVersus() {
		// Check if we need to animate
		if (!m_animatePanelsIn) {
			return;
		}

		if (versusContainer) {
			versusContainer.SetActive(true);

			// Enlarge the image
			float animationTime = 0.2f;
			Vector3 originScale = versusContainer.transform.localScale;
			Vector3 popedInVector = 1.5f * originScale;
			LeanTween.cancel(versusContainer);
			LeanTween.value(versusContainer, originScale, popedInVector, animationTime / 2f).setOnUpdate(delegate(Vector3 tweenValue) {
				versusContainer.transform.localScale = tweenValue;
			}).setEase(LeanTweenType.easeOutQuad);
			LeanTween.value(versusContainer, popedInVector, originScale, animationTime / 2f).setOnUpdate(delegate(Vector3 tweenValue) {
				versusContainer.transform.localScale = tweenValue;
			}).setEase(LeanTweenType.easeOutQuad).setDelay(animationTime / 2f);
		}
	}

	/// <summary>
	/// The grid is cleared before the wait, which is 0.05 s when animating and 0.1 s otherwise, so
	/// m_playerUnits is read only after that delay. Null units are skipped. Items never act on
	/// click, and until all basic FTUEs are done their button transition is turned off and they are
	/// made non-interactable.
	/// </summary>
	private IEnumerator PopulateSquadUnits() {
		if (attackersPanel) {
			AnimateUnitPanel(attackersPanel, true);
		}

		// All of this stuff is to give the Versus sprites enough time to pop in
		GameObjectUtil.DestroyChildren(attackerGrid.gameObject);
		float yieldTime = 0.1f;
		if (m_animatePanelsIn) {
			yieldTime = 0.05f;
		}
		yield return new WaitForSeconds(yieldTime);
		foreach (UnitItemModel squadUnitModel in m_playerUnits) {
			if (squadUnitModel != null) {
				GameObject attackerGridItem = UIUtil.AddChild(attackerGrid.gameObject, unitGridItemPrefab, false);
				ExperientialItemGridItem attackerItem = attackerGridItem.GetComponent<ExperientialItemGridItem>();
				attackerItem.Populate(squadUnitModel);
				attackerItem.isAddable = false;
				attackerItem.isRemoveable = false;
				if (FTUEManager.instance.AreAllBasicFTUEsDone()) {
					attackerItem.clickAction = ExperientialItemGridItem.Action.None;
				} else {
					attackerItem.clickAction = ExperientialItemGridItem.Action.None;
					Button attackerButton = attackerItem.GetComponent<Button>();
					if (attackerButton != null) {
						attackerButton.transition = Selectable.Transition.None;
						attackerItem.interactable = false;
					}
				}
			}
		}
	}

	private void OnGridItemClick(ExperientialItemGridItem gridItem) {
	}

	/// <summary>
	/// Unlike the attacker grid, this grid is cleared after the wait and then reactivated. A null
	/// list leaves it empty but active, which RefreshNextPanel reads as having an opponent or
	/// loading.
	/// </summary>
	private IEnumerator PopulateDefenderUnits(List<UnitItemModel> defenderUnitModels) {
		if (defendersPanel) {
			AnimateUnitPanel(defendersPanel, false);
		}

		float yieldTime = 0.1f;
		yield return new WaitForSeconds(yieldTime);
		// All of this stuff is to give the Versus sprites enough time to pop in
		GameObjectUtil.DestroyChildren(defenderGrid.gameObject);
		defenderGrid.gameObject.SetActive(true);
		if (defenderUnitModels != null) {
			foreach (UnitItemModel defenderUnitModel in defenderUnitModels) {
				if (defenderUnitModel != null) {
					GameObject defenderGridItem = UIUtil.AddChild(defenderGrid.gameObject, unitGridItemPrefab, false);
					ExperientialItemGridItem defenderItem = defenderGridItem.GetComponent<ExperientialItemGridItem>();
					defenderItem.Populate(defenderUnitModel);
					defenderItem.isAddable = false;
					defenderItem.isRemoveable = false;
					defenderItem.clickAction = ExperientialItemGridItem.Action.None;
					Button defenderButton = defenderItem.GetComponent<Button>();
					if (defenderButton != null) {
						defenderButton.transition = Selectable.Transition.None;
						defenderItem.interactable = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the reward row from scratch in a fixed order: loot, then each resource with an
	/// amount above 0 as an abbreviated number, then PVP medals through localized text, then
	/// tournament points. No tiles are added without a prefab, and empty labels add no tile.
	/// </summary>
	private void PopulateRewards(Dictionary<string, int> resources, string lootLabel = null, string pvpMedalLabel = null, string userTournamentPointsLabel = null) {
		if (rewardPanel) {
			rewardPanel.gameObject.SetActive(true);
		}

		if (rewardLayout) {
			GameObjectUtil.DestroyChildren(rewardLayout.gameObject);

			if (rewardGridItemPrefab) {
				// Always populate the loot option because it's different for PVP
				if (!string.IsNullOrEmpty(lootLabel)) {
					GameObject lootGridItem = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab, false);
					IconAndLabelBehaviour lootIconAndLabel = lootGridItem.GetComponent<IconAndLabelBehaviour>();
					lootIconAndLabel.labelText = lootLabel;
					lootIconAndLabel.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/resources/LootIcon");
				}

				if (resources != null) {
					// Loop through the resource rewards
					foreach (string resourceType in resources.Keys) {
						int amount = resources[resourceType];
						if (amount > 0) {
							GameObject resourceIconGridItem = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab, false);
							IconAndLabelBehaviour resourceIconAndLabel = resourceIconGridItem.GetComponent<IconAndLabelBehaviour>();
							resourceIconAndLabel.labelText = StringUtil.AbbreviateNumber(amount);
							resourceIconAndLabel.iconSprite = SpriteHelper.instance.GetResourceIconSprite(resourceType);
						}
					}
				}

				// Show the PVP medal reward
				if (!string.IsNullOrEmpty(pvpMedalLabel)) {
					GameObject pvpMedalGridItem = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab, false);
					IconAndLabelBehaviour pvpMedalIconAndLabel = pvpMedalGridItem.GetComponent<IconAndLabelBehaviour>();
					pvpMedalIconAndLabel.labelText = LocalizationHelper.Instance.GetText("BattleSelectDialog_MedalRewardCount", new Dictionary<string, string>() {
						{ "medals", pvpMedalLabel }
					});
					pvpMedalIconAndLabel.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/campaign/PVPMedalIcon");
				}

				// Show the User Tournament reward
				if (!string.IsNullOrEmpty(userTournamentPointsLabel)) {
					GameObject userTournamentPointsGridItem = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab, false);
					IconAndLabelBehaviour userTournamentPointsIconAndLabel = userTournamentPointsGridItem.GetComponent<IconAndLabelBehaviour>();
					userTournamentPointsIconAndLabel.labelText = userTournamentPointsLabel;
					userTournamentPointsIconAndLabel.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/campaign/UserTournamentIcon");
				}
			}
		}
	}
	#endregion

	#region Opponent
	/// <summary>
	/// Clears every opponent-specific view, disables input without the extra flags, then queues the
	/// GetOpponent transaction with the refresh flag as metadata. Input comes back in
	/// OnGetOpponentResult unless the result is a warning.
	/// </summary>
	private void GetOpponent(bool refresh = false) {
		if (nameText) {
			nameText.text = string.Empty;
		}
		if (tierText) {
			tierText.text = string.Empty;
			if (tierPanel) {
				tierPanel.SetActive(false);
			}
		}
		if (tierRewardsButton) {
			tierRewardsButton.gameObject.SetActive(false);
		}
		if (defenderGrid) {
			GameObjectUtil.DestroyChildren(defenderGrid.gameObject);
		}
		if (rewardLayout) {
			GameObjectUtil.DestroyChildren(rewardLayout.gameObject);
		}
		if (rewardPanel) {
			rewardPanel.gameObject.SetActive(false);
		}
		RefreshNextPanel();

		DisableAllSelectableComponents(false, false);

		Dictionary<string, object> metadata = new Dictionary<string, object>() {
			{ "refresh", refresh },
		};

		Transaction transaction = new Transaction("GetOpponent", metadata, OnGetOpponentResult);
		// For a paid refresh the metadata is validated before success is reported.
		if (refresh) {
			transaction.metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess;
		}		
		MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(transaction);
	}

	/// <summary>
	/// Unity reports a destroyed component as equal to null, so this check stops a late reply from
	/// touching a closed dialog. A warning clears the whole dialog stack.
	/// </summary>
	private void OnGetOpponentResult(TransactionResult result) {
		// Check if the dialog no longer exist
		if (this == null) {
			return;
		}

		if (result.isWarning) {
			DialogManager.instance.ClearDialogStack();
		} else {
			// Reenable Selectable components
			ReenableSelectableComponents();

			Dictionary<string, object> data = result.data as Dictionary<string, object>;
			if (data != null) {
				PVPOpponentModel opponentModel = new PVPOpponentModel();
				if (data.ContainsKey("user")) {
					// The user entry is serialized back to JSON and deserialized as UserInfoModel,
					// turning the loose dictionary into the typed model.
					opponentModel.userInfo = (UserInfoModel)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(data["user"]), typeof(UserInfoModel));
				}
				// An "items" list means a generated opponent, whose keep and defenders are picked
				// from the item list. Otherwise the keep and defenders come from separate keys,
				// and defenders that do not convert to UnitItemModel are dropped.
				if (data.ContainsKey("items")) {
					// Auto-generated opponents
					ItemModelList itemModelList = new ItemModelList();
					itemModelList.AddItems(ParseUtil.GetItemModels(data["items"] as List<object>));

					opponentModel.keepModel = ItemHelper.instance.GetKeep(itemModelList);
					opponentModel.defenderModels = ItemHelper.instance.GetDefenders(itemModelList);
				} else {
					// Actual users
					if (data.ContainsKey("keep")) {
						opponentModel.keepModel = ParseUtil.GetItemModel(data["keep"] as ParseObject) as BuildingItemModel;
					}
					if (data.ContainsKey("defenders")) {
						// Convert to UnitItemModels
						opponentModel.defenderModels = new List<UnitItemModel>();
						List<object> parseObjects = data["defenders"] as List<object>;
						if (parseObjects != null) {
							foreach (ParseObject parseObject in parseObjects) {
								UnitItemModel model = ParseUtil.GetItemModel(parseObject) as UnitItemModel;
								if (model != null) {
									opponentModel.defenderModels.Add(model);
								}
							}
						}
					}
				}
				PopulateOpponent(opponentModel);
			}
		}
	}

	/// <summary>
	/// Returns null until an opponent with user info has been cached.
	/// </summary>
	public string GetOpponentName() {
		string result = null;
		if (m_currentOpponent != null && m_currentOpponent.userInfo != null) {
			result = m_currentOpponent.userInfo.username;
		}
		return result;
	}

	/// <summary>
	/// The opponent is cached even when incomplete, but the view is filled only when both user info
	/// and keep are present; otherwise the grids cleared by GetOpponent stay empty.
	/// </summary>
	private void PopulateOpponent(PVPOpponentModel opponent) {
		// Cache
		m_currentOpponent = opponent;
		if (m_currentOpponent != null && m_currentOpponent.userInfo != null && m_currentOpponent.keepModel != null) {
			if (nameText) {
				nameText.text = opponent.userInfo.username;
				nameText.gameObject.SetActive(true);
			}
			if (tierText) {
				tierText.text = LocalizationHelper.Instance.GetText("BattleSelectDialog_Tier", new Dictionary<string, string>() {
					{ "tier", opponent.userInfo.tier.ToString() }
				});
				if (tierPanel) {
					tierPanel.SetActive(true);
				}
			}
			if (tierRewardsButton) {
				tierRewardsButton.gameObject.SetActive(true);
			}

			StartDefenderSquadCoroutine(opponent.defenderModels);

			// Base rewards depend on the opponent's tier, and an active PVP user event adds its
			// extra resources on top.
			Dictionary<string, int> resources = PVPHelper.instance.GetResourceRewards(opponent.userInfo.tier);

			// Check for a PVP user event
			UserEventScheduleConfig pvpUserEventScheduleConfig = UserEventHelper.instance.GetActiveScheduleConfigByType(UserEventType.PVP);
			if (pvpUserEventScheduleConfig != null) {
				resources = PVPUserEventHelper.instance.AddAdditionalResourceRewards(pvpUserEventScheduleConfig.templateName, opponent.userInfo.tier, resources);
			}
			
			string lootLabel = PVPHelper.instance.GetLootItemPackLabel(opponent.userInfo.tier);
			int medalsForWin = PVPHelper.instance.GetMedalsForNextWin();
			// A win worth more than one medal uses the localized streak text; 1 or 0 is shown as
			// the bare number.
			string medalLabel = medalsForWin > 1 ? LocalizationHelper.Instance.GetPrefixedText("Streak", "DialogLabel_", new Dictionary<string, string>() {
					{ "medals", medalsForWin.ToString() }
				}) : medalsForWin.ToString();
			string userTournamentPointsLabel = null;

			// Check for UserTournament PVP rewards
			bool isUserInUserTournament = UserTournamentHelper.instance.IsCurrentUserInUserTournament();
			// Tournament points are shown only while the current user is in a tournament.
			if (isUserInUserTournament) {
				userTournamentPointsLabel = UserTournamentHelper.instance.GetUserTournamentPointsForWin().ToString();
			}

			PopulateRewards(resources, lootLabel, medalLabel, userTournamentPointsLabel);

			RefreshNextPanel();
		}
	}
	#endregion

	/// <summary>
	/// In PVP mode the panel follows whether the defender grid is active; GetOpponent only destroys
	/// its children, so the panel also stays visible while a new opponent loads.
	/// </summary>
	private void RefreshNextPanel() {
		if (!m_isPVP) {
			nextPanel.SetActive(false);
		} else {
			// Show the "Find New Opponent" when we're still loading or when we have an opponent
			nextPanel.SetActive(defenderGrid.gameObject.activeSelf);
		}
	}
}

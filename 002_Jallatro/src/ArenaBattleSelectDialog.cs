/*
 * Shows a pre-battle preview of three waves, the player's attacker team against a defender team,
 * for either a campaign level or a PVP opponent. PopulateCampaignLevel reads the defender waves
 * from campaign data. PopulatePVP instead sends a GetArenaOpponent transaction, and
 * OnGetPVPOpponentResult and PopulateOpponent fill the same defenderWaves and defenderItems.
 * ShowWave then sets currentWaveIndex, and RefreshCurrentWave redraws both sides through
 * PopulateWave. PopulateRewards builds the reward grid and tags some items so a rewarded video can
 * later highlight them and count their numbers up. Attacking checks the attacker waves, spends
 * energy and starts the battle, with input disabled while a purchase or transaction is pending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using Jallatro.Data;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Data.Transactions;
using Jallatro.Utils;
using Jallatro.Helpers;
using Jallatro.Constants;
using Newtonsoft.Json;
using Jallatro;

public class ArenaBattleSelectDialog : BaseDialog
{
	/// <summary>
	/// Hidden while a PVP opponent is being fetched and shown again by PopulateRewards.
	/// </summary>
	public GameObject rewardPanel;
	public LayoutGroup rewardLayout;
	public GameObject rewardGridItemPrefab;
	public Text waveText;
	/// <summary>
	/// Panel i previews slot i of the current attacker wave; PopulateWave uses at most four of
	/// them.
	/// </summary>
	public List<UnitItemPreviewPanel> attackersPreviewPanels;
	public List<UnitItemPreviewPanel> defenderPreviewPanels;
	public EnergyBarBehaviour energyBar;
	public Button fightButton;
	public Text previousButtonText;
	public Text nextButtonText;
	public Text attackerAttackDamage;
	public Text attackerArmor;
	public Text attackerHitPoints;
	public Text defenderAttackDamage;
	public Text defenderArmor;
	public Text defenderHitPoints;
	public RectTransform attackerAttributesPanel;
	public RectTransform defenderAttributesPanel;
	public GridLayoutGroup attackerSchoolContainer;
	public GridLayoutGroup defenderSchoolContainer;
	/// <summary>
	/// AddSchoolAttribute picks one of these five sprites for each unit that belongs to a school.
	/// </summary>
	public Sprite schoolFireIcon;
	public Sprite schoolIceIcon;
	public Sprite schoolArcaneIcon;
	public Sprite schoolLightIcon;
	public Sprite schoolDarkIcon;
	public Text nameText;
	public GameObject gridItemPrefab;
	public GameObject defenderGridItemPrefab;
	/// <summary>
	/// Placed in any slot that has no unit, either because the wave is shorter than the panel count
	/// or because its entry is null.
	/// </summary>
	public GameObject missingGridItemPrefab;
	public ItemFilterPanel filterPanel;
	public GridLayoutGroup itemsLayoutGroup;
	/// <summary>
	/// Indexed like the waves: RefreshCurrentWave tints the button at currentWaveIndex white and
	/// the others grey.
	/// </summary>
	public List<Button> attackerTabButtons;
	public Button nextButton;
	public Button previousButton;
	public LayoutGroup attackerLayoutGroup;
	public LayoutGroup defenderLayoutGroup;
	public Button findNewOpponentButton;
	public Text findNewOpponentCostText;
	public Image currentSchoolIcon;
	public Text currentSchoolTimerText;
	/// <summary>
	/// The button and the bonus label below it alternate: OnEnable, Update and
	/// ShowVideoAdRewardsActivated show one, the other, or neither when no ad is available.
	/// </summary>
	public Button rewardVideoButton;
	public Text rewardVideoActiveLabel;

	/// <summary>
	/// The campaign fields are set by PopulateCampaignLevel and later passed to the reward lookups
	/// and to StartCampaignLevel; in PVP they keep their defaults.
	/// </summary>
	private string m_campaignName;
	private int m_campaignLevel;
	private int m_campaignStars = 1;
	/// <summary>
	/// Filled by PopulateCampaignRewards and fetched again after a successful video ad, so the
	/// battle starts with the later value.
	/// </summary>
	private Dictionary<string, int> m_campaignResourceRewards;
	private List<LootModel> m_campaignLoots;
	/// <summary>
	/// Time of the last school-icon refresh; Update uses it to refresh at most about once a second.
	/// </summary>
	private float m_lastUpdateTime;

    /// <summary>
    /// Ranges from 0 to 2; it is set only through ShowWave, and next and previous navigation stays
    /// within that range.
    /// </summary>
    public int currentWaveIndex { get; private set; }

    public ItemModelList defenderItems { get; private set; }

    /// <summary>
    /// Null until a campaign level or PVP opponent is loaded; RefreshCurrentWave indexes it by
    /// currentWaveIndex.
    /// </summary>
    public List<List<UnitItemModel>> defenderWaves { get; private set; }

    public bool isPVP { get; private set; }

    public PVPOpponentModel currentOpponent { get; private set; }

    /// <summary>
    /// Stays 0 unless a tier config is found; 0 hides the find-opponent button and makes a refresh
    /// free.
    /// </summary>
    public int refreshCost { get; private set; }

    /// <summary>
    /// Selects the routing branch in OnBackButtonClick instead of a plain Back().
    /// </summary>
    public bool forceBackButtonToLoadCampaignDialog { get; set; }

    protected override void Awake()
	{
		// These panels start hidden; PopulateWave shows the attributes panels once units load, and
		// PopulatePVP shows the find-opponent button when it has a cost.
		if (defenderAttributesPanel)
			defenderAttributesPanel.gameObject.SetActive(false);
		if (attackerAttributesPanel)
			attackerAttributesPanel.gameObject.SetActive(false);
		if (findNewOpponentButton)
			findNewOpponentButton.gameObject.SetActive(false);

		RefreshCurrentSchoolIcon();
	}

	protected void Update()
	{
		// realtimeSinceStartup ignores Time.timeScale. For example, with the last refresh at 10.0
		// s, the next one happens on the first frame after 11.0 s.
		float currentTime = Time.realtimeSinceStartup;
		if (currentTime > m_lastUpdateTime + 1.0f)
		{
			m_lastUpdateTime = currentTime;
			RefreshCurrentSchoolIcon();
		}

		// While the bonus label is visible it is updated every frame; an empty remaining time
		// means the bonus has ended, so the video button is offered again.
		if (rewardVideoActiveLabel.gameObject.activeInHierarchy)
		{
			string timeRemaining = AdHelper.instance.getBonusTimeRemaining();
			if (string.IsNullOrEmpty(timeRemaining))
			{
				rewardVideoActiveLabel.gameObject.SetActive(false);
				rewardVideoButton.gameObject.SetActive(true);
			}
			else
			{
				rewardVideoActiveLabel.text = "Bonus: " + timeRemaining;
			}
		}
	}

	private void OnEnable()
	{
		// Three cases: a running bonus shows the label, no available ad hides both, and an
		// available ad shows the button.
		bool cooldownActive = AdHelper.instance.isCooldownActive();
		if (cooldownActive)
		{
			rewardVideoButton.gameObject.SetActive(false);
			rewardVideoActiveLabel.gameObject.SetActive(true);
		}
		else if (!cooldownActive && !AdManager.instance.IsVideoAdAvailable())
		{
			rewardVideoButton.gameObject.SetActive(false);
			rewardVideoActiveLabel.gameObject.SetActive(false);

		}
		else if (!cooldownActive && AdManager.instance.IsVideoAdAvailable())
		{
			rewardVideoButton.gameObject.SetActive(true);
			rewardVideoActiveLabel.gameObject.SetActive(false);
		}
	}

	public override void OnBackButtonClick()
	{
		// The back routes are: a campaign tied to a user event returns to that event's level
		// select, PVP during an active PVP event opens the event menu, other PVP goes Back(), and
		// any other campaign opens the default campaign dialog.
		if (forceBackButtonToLoadCampaignDialog)
		{
			// In PVP m_campaignName is empty, so campaignConfig is null and routing falls through
			// to the isPVP check.
			CampaignConfig campaignConfig = !string.IsNullOrEmpty(m_campaignName) ? CampaignHelper.instance.GetCampaignConfig(m_campaignName) : null;
			if (campaignConfig != null && !string.IsNullOrEmpty(campaignConfig.userEventName))
			{
				Close();
				var campaignDialog = DialogManager.instance.StackDialog<CampaignUserEventLevelSelectDialog>();
				if (campaignDialog)
				{
					campaignDialog.Populate(UserEventHelper.instance.GetActiveScheduleConfigByTemplateName(campaignConfig.userEventName), "city");
				}
			}
			else if (isPVP)
			{
				// If PVP is an active User Event, go back to the UE menu
				var pvpEvent = UserEventHelper.instance.GetActiveScheduleConfigByType(UserEventType.PVPArena);
				if (pvpEvent != null)
				{
					Close();
					var dialog = DialogManager.instance.DisplayDialog<UserEventMenuDialog>();
					if (dialog)
					{
						dialog.Populate(pvpEvent, "Welcome Screen");
					}
				}
				else
				{
					// Default to city
					Back();
				}
			}
			else
			{
				// Default to campaign
				var campaignDialog = DialogManager.instance.DisplayDialog<CampaignDialog>();
				if (campaignDialog)
				{
					campaignDialog.Populate("campaign_default");
				}
			}
		}
		else
		{
			Back();
		}
	}

	public void OnRewardVideoButtonClick()
	{
		if(AdManager.instance.IsVideoAdAvailable())
		{
			// Only a successful playback schedules the reward display; a failed or skipped ad
			// changes nothing.
			AdManager.instance.PlayVideoAd(delegate(bool success)
			{
				if(success)
				{
					// Invoke finds the method by its name string after a 0.8 s delay, so renaming
					// ShowVideoAdRewardsActivated without updating this string silently stops the
					// reward display.
					Invoke("ShowVideoAdRewardsActivated", 0.8f);
				}
			});
		}
	}

	private void ShowVideoAdRewardsActivated()
	{
		// Called from RewardVideoButton.OnClick
		AdHelper.BonusTextFlyUp(rewardPanel);
		// Campaign rewards are fetched again so that m_campaignResourceRewards, which is later
		// passed to StartCampaignLevel, reflects the state after the ad.
		if(!isPVP)
		{
			bool completed = CampaignHelper.instance.HasCompletedLevel(m_campaignName, m_campaignLevel, m_campaignStars);
			m_campaignResourceRewards = CampaignHelper.instance.GetCampaignLevelResourceRewards(m_campaignName, m_campaignLevel, m_campaignStars, completed);
		}
		// Items are found by component, and only those that PopulateRewards tagged
		// "adBonusEligible" are considered. Those are the loot and resource items built while no
		// cooldown was active, never the medal or tournament items.
		IconAndLabelBehaviour[] gridItems = rewardLayout.gameObject.GetComponentsInChildren<IconAndLabelBehaviour>();
		bool adBonusEligible = false;
		foreach(var item in gridItems)
		{
			bool isAdBonusEligible = item.info.Equals("adBonusEligible");
			if(!isAdBonusEligible)
			{
				continue;
			}
			// An item is highlighted only if the cooldown is now running; the count-up runs only
			// when at least one item was highlighted.
			if(AdHelper.instance.isCooldownActive())
			{
				item.icon.gameObject.AddComponent<ButtonShimmer>();
				item.label.color = Color.green;
				adBonusEligible = true;
			}
		}
		rewardVideoActiveLabel.gameObject.SetActive(true);
		rewardVideoButton.gameObject.SetActive(false);
		if(adBonusEligible)
		{
			StartCoroutine(rackAdRewardText(gridItems));
		}
	}

	private IEnumerator rackAdRewardText(IconAndLabelBehaviour[] gridItems)
	{
		// A multiplier of 1 or less leaves every label unchanged.
		var multiplier = AdHelper.instance.getRewardVideoBonusMultiplier();
		if(multiplier > 1)
		{
			foreach(var item in gridItems)
			{
				int currentValue;
				// A label that doesn't parse as a plain int, or that wasn't tagged, is skipped and
				// keeps its text.
				bool isNumber = int.TryParse(item.label.text, out currentValue);
				bool isAdBonusEligible = item.info.Equals("adBonusEligible");
				if(!isNumber || !isAdBonusEligible)
				{
					continue;
				}
				int newValue = currentValue*multiplier;
				int delta = newValue - currentValue;
				// The label counts up in steps of about a tenth of the gain. For example, 25 with
				// multiplier 2 gives 50; delta 25 gives step 2, the count runs 27, 29 … 51, and
				// then the final assignment sets exactly 50. A gain of 10 or less steps by 1.
				int iterationValue = 1;
				if(delta > 10)
				{
					iterationValue = (newValue - currentValue)/10;
				}
				while(currentValue < newValue)
				{
					currentValue += iterationValue;
					item.label.text = currentValue.ToString();
					// One step per frame, and items animate one after another rather than
					// together.
					yield return new WaitForEndOfFrame();
				}
				item.label.text = newValue.ToString();
			}
		}
	}

	public override void OnUnstack(bool refreshDialog = false)
	{
		// Called when a dialog stacked on top closes; input is re-enabled, and on refresh the
		// edited attacker waves are saved and both sides are redrawn.
		base.OnUnstack(refreshDialog);

		ReenableSelectableComponents();

		if (refreshDialog)
		{
			ArenaManager.instance.SaveArenaWaves(ArenaContext.Attacker);

			RefreshCurrentWave();
		}
	}

	public void AddSchoolAttribute(GridLayoutGroup grid, UnitStats stats)
	{
		// Returns early when the unit's item has no school. Only the first matching school,
		// checked in the order Fire, Arcane, Ice, Dark, Light, gets an icon, so each unit adds at
		// most one.
		ItemModel itemModel = ItemUtil.GetItemModel(stats.gameObject);
		if (SchoolUtil.TotalSchools(itemModel.name) <= 0) return;

		GameObject gameObject = new GameObject();
		Image image = gameObject.AddComponent<Image>();

		if (SchoolUtil.IsInSchool("Fire", itemModel.name))
			image.sprite = schoolFireIcon;
		else if (SchoolUtil.IsInSchool("Arcane", itemModel.name))
			image.sprite = schoolArcaneIcon;
		else if (SchoolUtil.IsInSchool("Ice", itemModel.name))
			image.sprite = schoolIceIcon;
		else if (SchoolUtil.IsInSchool("Dark", itemModel.name))
			image.sprite = schoolDarkIcon;
		else if (SchoolUtil.IsInSchool("Light", itemModel.name))
			image.sprite = schoolLightIcon;

		if (image.sprite != (Sprite)null)
			UIUtil.AttachChild(grid.gameObject, gameObject);
	}

	public void PopulateWave(ArenaContext context, List<UnitItemModel> wave, ItemModelList items)
	{
		// The ArenaContext picks the attacker or defender version of every widget; only the y
		// position passed to the preview differs in value.
		float initialYPosition = context == ArenaContext.Attacker ? 0.1f : 1f;
		RectTransform attributesPanel = context == ArenaContext.Attacker ? attackerAttributesPanel : defenderAttributesPanel;
		GridLayoutGroup schoolContainer = context == ArenaContext.Attacker ? attackerSchoolContainer : defenderSchoolContainer;
		List<UnitItemPreviewPanel> previewPanels = context == ArenaContext.Attacker ? attackersPreviewPanels : defenderPreviewPanels;
		LayoutGroup layoutGroup = context == ArenaContext.Attacker ? attackerLayoutGroup : defenderLayoutGroup;
		Text attackDamageText = context == ArenaContext.Attacker ? attackerAttackDamage : defenderAttackDamage;
		Text armorText = context == ArenaContext.Attacker ? attackerArmor : defenderArmor;
		Text hitPointsText = context == ArenaContext.Attacker ? attackerHitPoints : defenderHitPoints;

		// The side is cleared before redrawing so that icons, previews and totals from the
		// previous wave don't linger.
		if (attributesPanel) attributesPanel.gameObject.SetActive(false);
		if (schoolContainer) schoolContainer.gameObject.DestroyChildren();
		if (previewPanels != null)
		{
			foreach (UnitItemPreviewPanel previewPanel in previewPanels)
			{
				if (previewPanel != null) previewPanel.Clear();
			}
		}

		if (layoutGroup)
		{
			layoutGroup.gameObject.DestroyChildren();

			float totalAttackDamage = 0f;
			float totalArmor = 0f;
			float totalHitPoints = 0f;

			// Draws min(4, panel count) slots. For example, a two-unit wave with four panels gives
			// two unit items and two missing placeholders; units past the slot count are not
			// shown.
			int max = Mathf.Min(4, previewPanels.Count);
			for (int i = 0; i < max; i++)
			{
				UnitItemModel itemModel = i < wave.Count ? wave[i] : null;
				GameObject itemGridItemPrefab = itemModel != null ? defenderGridItemPrefab : missingGridItemPrefab;
				GameObject gridItem = UIUtil.AddChild(layoutGroup.gameObject, itemGridItemPrefab);
				ExperientialItemGridItem experientialItemGridItem = GameObjectUtil.GetComponent<ExperientialItemGridItem>(gridItem);
				if (itemModel != null)
				{
					if (experientialItemGridItem != null)
					{
						// Only attacker items get the click handler and the "Edit" text, so
						// clicking one opens the team editor; defender items are display-only.
						if (context == ArenaContext.Attacker)
						{
							experientialItemGridItem.clickListeners += OnGridItemClick;
							experientialItemGridItem.textLarge.text = LocalizationHelper.Instance.GetText("Edit");
						}
						experientialItemGridItem.Populate(itemModel);
						experientialItemGridItem.interactable = true;
						experientialItemGridItem.isAddable = false;
						experientialItemGridItem.isRemoveable = false;
						experientialItemGridItem.isSelected = false;
						// Only the first slot shows its small icon.
						if (i == 0) experientialItemGridItem.iconSmall.gameObject.SetActive(true);
					}

					if (previewPanels != null)
					{
						UnitItemPreviewPanel unitPreview = previewPanels[i];
						if (unitPreview != null)
						{
							unitPreview.gameObject.SetActive(true);
							unitPreview.Populate(itemModel, false, "SwapIn", null, initialYPosition, items);
							// The totals are shared by every slot's load callback and accumulate
							// as each unit loads, and the texts show the running sum rounded up.
							// For example, attack values 12.3 then 7.5 show "13" then "20". The
							// panel appears once total attack is nonzero.
							unitPreview.onUnitGameObjectLoadCallback = delegate()
							{
								if (unitPreview.unit != null)
								{
									UnitStats unitStats = unitPreview.unit.GetComponent<UnitStats>();
									if (unitStats != null)
									{
										totalAttackDamage += unitStats.AttackDamage;
										totalArmor += unitStats.Armor;
										totalHitPoints += unitStats.MaxHitPoints;
										AddSchoolAttribute(schoolContainer, unitStats);
									}

									if (attributesPanel)
										attributesPanel.gameObject.SetActive(totalAttackDamage == 0 ? false : true);
									if (attackDamageText)
										attackDamageText.text = Mathf.Ceil(totalAttackDamage).ToString();
									if (hitPointsText)
										hitPointsText.text = Mathf.Ceil(totalHitPoints).ToString();
									if (armorText)
										armorText.text = Mathf.Ceil(totalArmor).ToString();
								}
							};
						}
					}
				}
			}
		}
	}

	public void PopulateCampaignLevel(string campaignName, int campaignLevel, int campaignStars)
	{
		// The navigation and fight buttons stay hidden unless ShowWave runs at the end and sets
		// them for wave 0.
		m_campaignName = campaignName;
		m_campaignLevel = campaignLevel;
		m_campaignStars = campaignStars;
		previousButton.gameObject.SetActive(false);
		nextButton.gameObject.SetActive(false);
		fightButton.gameObject.SetActive(false);

		CampaignConfig campaignConfig = CampaignHelper.instance.GetCampaignConfig(m_campaignName);
		if (campaignConfig != null)
		{
			if (nameText)
			{
				nameText.text = CampaignHelper.instance.GetCampaignLevelDisplayName(m_campaignName, m_campaignLevel, m_campaignStars);
				nameText.gameObject.SetActive(true);
			}
			if (energyBar)
				energyBar.Populate(campaignConfig.energyType);

			// A null result means no such level; the dialog closes and an alert is shown. If the
			// config lookup itself fails, defenderWaves keeps its earlier value, which is null on
			// a fresh dialog.
			defenderWaves = ArenaHelper.instance.GetCampaignLevelWaves(m_campaignName, m_campaignLevel, m_campaignStars, false);
            if (defenderWaves != null)
            {
                defenderItems = CampaignHelper.instance.GetCampaignLevelItems(m_campaignName, m_campaignLevel, m_campaignStars, true);
            }
            else
            {
                DialogManager.instance.CloseCurrentDialog();
                DialogHelper.DisplayAlert("No Level Found", "We don't have a level called campaign_level/" + m_campaignName + "_level_" + m_campaignLevel.ToString());
            }
		}

		if (defenderWaves == null)
			return;

		PopulateCampaignRewards();
		ShowWave(0);
	}

	private void PopulateCampaignRewards()
	{
		// Whether the level was already completed at these stars is passed to both reward lookups,
		// which take it into account.
		bool completed = CampaignHelper.instance.HasCompletedLevel(m_campaignName, m_campaignLevel, m_campaignStars);
		m_campaignResourceRewards = CampaignHelper.instance.GetCampaignLevelResourceRewards(m_campaignName, m_campaignLevel, m_campaignStars, completed);
		m_campaignLoots = CampaignHelper.instance.GetCampaignLevelLoots(m_campaignName, m_campaignLevel, m_campaignStars, completed);

		// The loot item shows the number of loots; a null label skips the loot item entirely.
		string lootLabel = m_campaignLoots != null && m_campaignLoots.Count > 0 ? m_campaignLoots.Count.ToString() : null;
		PopulateRewards(m_campaignResourceRewards, lootLabel);
	}

	/// <summary>
	/// Items are built in the order loot, resources with a positive count, medals, tournament
	/// points. Items built during a cooldown are highlighted at once; the others get the info tag
	/// that ShowVideoAdRewardsActivated looks for.
	/// </summary>
	private void PopulateRewards(Dictionary<string, int> resources, string lootLabel = null, string pvpMedalLabel = null, string userTournamentPointsLabel = null)
	{
		if (rewardPanel)
			rewardPanel.gameObject.SetActive(true);

		if (rewardLayout)
		{
			rewardLayout.gameObject.DestroyChildren();

			if (rewardGridItemPrefab)
			{
				if (!string.IsNullOrEmpty(lootLabel))
				{
					GameObject gridItem = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab);
					IconAndLabelBehaviour iconAndLabelBehaviour = gridItem.GetComponent<IconAndLabelBehaviour>();
					iconAndLabelBehaviour.labelText = lootLabel;
					iconAndLabelBehaviour.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/resources/LootIcon");

					if(AdHelper.instance.isCooldownActive())
					{
						iconAndLabelBehaviour.icon.gameObject.AddComponent<ButtonShimmer>();
						iconAndLabelBehaviour.label.color = Color.green;
					}
					else
					{
						iconAndLabelBehaviour.info = "adBonusEligible"; // yuck
					}
				}

				if (resources != null)
				{
					foreach (string resourceName in resources.Keys)
					{
						int resourceCount = resources[resourceName];
						if (resourceCount > 0)
						{
							GameObject gridItem = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab);
							IconAndLabelBehaviour iconAndLabelBehaviour = gridItem.GetComponent<IconAndLabelBehaviour>();
							// Resource counts are abbreviated to two places, and the video
							// count-up only animates labels that still parse as plain integers.
							iconAndLabelBehaviour.labelText = StringUtil.AbbreviateNumber(resourceCount, 2);
							iconAndLabelBehaviour.iconSprite = SpriteHelper.instance.GetResourceIconSprite(resourceName);
							
							if(AdHelper.instance.isCooldownActive())
							{
								iconAndLabelBehaviour.icon.gameObject.AddComponent<ButtonShimmer>();
								iconAndLabelBehaviour.label.color = Color.green;
							}
							else
							{
								iconAndLabelBehaviour.info = "adBonusEligible"; // yuck
							}
						}
					}
				}
				
				if (!string.IsNullOrEmpty(pvpMedalLabel))
				{
					GameObject gridItem = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab);
					IconAndLabelBehaviour iconAndLabelBehaviour = gridItem.GetComponent<IconAndLabelBehaviour>();
					iconAndLabelBehaviour.labelText = LocalizationHelper.Instance.GetText("BattleSelectDialog_MedalRewardCount", new Dictionary<string, string> { { "medals", pvpMedalLabel } });
					iconAndLabelBehaviour.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/campaign/PVPMedalIcon");
				}

				if (!string.IsNullOrEmpty(userTournamentPointsLabel))
				{
					GameObject gridItem = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab);
					IconAndLabelBehaviour iconAndLabelBehaviour = gridItem.GetComponent<IconAndLabelBehaviour>();
					iconAndLabelBehaviour.labelText = userTournamentPointsLabel;
					iconAndLabelBehaviour.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/campaign/UserTournamentIcon");
				}
			}
		}
	}

    public void PopulatePVP()
    {
        // isPVP also switches the back routing, the energy type and cost of an attack, and whether
        // the video reward refetches campaign rewards.
        isPVP = true;
        if (energyBar) energyBar.Populate("PVPArenaEnergy");

        if (findNewOpponentButton)
        {
            // The refresh cost comes from the player's current tier.
            PVPTierConfig tierConfig = PVPHelper.instance.GetTierConfig(PVPHelper.instance.GetTier());
            if (tierConfig != null) refreshCost = tierConfig.refreshCost;

            if (refreshCost > 0)
            {
                findNewOpponentCostText.text = StringUtil.AddCommasAtThousands(refreshCost);
                findNewOpponentButton.gameObject.SetActive(true);
            }
            else
            {
                findNewOpponentButton.gameObject.SetActive(false);
            }
        }

        previousButton.gameObject.SetActive(false);
        nextButton.gameObject.SetActive(false);
        fightButton.gameObject.SetActive(false);

        // The attacker side is drawn at once from the saved arena waves; the defender side waits
        // for the opponent transaction.
        PopulateWave(ArenaContext.Attacker, ArenaHelper.instance.GetWave(ArenaContext.Attacker, currentWaveIndex), ItemHelper.instance.GetItems());
        GetPVPOpponent();
    }

    private void GetPVPOpponent(bool refresh = false)
    {
        // The previous opponent's name, units and rewards are cleared before the request, and
        // input is disabled until the result arrives.
        if (nameText) nameText.text = string.Empty;

        if (defenderAttributesPanel) defenderAttributesPanel.gameObject.SetActive(false);
        if (defenderPreviewPanels != null)
        {
            foreach (UnitItemPreviewPanel unitItemPreviewPanel in defenderPreviewPanels)
            {
                if (unitItemPreviewPanel) unitItemPreviewPanel.Clear();
            }
        }

        if (defenderLayoutGroup) defenderLayoutGroup.gameObject.DestroyChildren();

        if (rewardLayout) rewardLayout.gameObject.DestroyChildren();
        if (rewardPanel) rewardPanel.gameObject.SetActive(false);

        DisableAllSelectableComponents(false, true);

        var parameters = new Dictionary<string, object>
        {
            {"refresh", refresh}
        };

        // refresh is sent to the server, and only a refresh request asks for metadata validation
        // before success.
        var transaction = new Transaction("GetArenaOpponent", parameters, OnGetPVPOpponentResult);

        if (refresh)
        {
            transaction.metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess;
        }

        TransactionManager.instance.AddTransaction(transaction);
    }

    private void OnGetPVPOpponentResult(TransactionResult result)
    {
        // Unity's overloaded == is true for a destroyed object, so a result that arrives after the
        // dialog is gone is ignored.
        if (this == null) return;

        // A warning result clears the whole dialog stack; this path does not re-enable input.
        if (result.isWarning)
        {
            DialogManager.instance.ClearDialogStack();
            return;
        }

        ReenableSelectableComponents();

        var json = result.data as Dictionary<string, object>;
        if (json != null)
        {
            PVPOpponentModel model = new PVPOpponentModel();
            // The user entry goes through a serialize-then-deserialize round trip to turn the
            // generic dictionary into a UserInfoModel. Waves are parsed only when items exist,
            // because MapWaves resolves each wave's strings against those items.
            if (json.ContainsKey("user")) model.userInfo = (UserInfoModel)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(json["user"]), typeof(UserInfoModel));
            if (json.ContainsKey("items"))
            {
                model.items = new ItemModelList();
                model.items.AddItems(ParseUtil.GetItemModels(json["items"] as List<object>));

                if (json.ContainsKey("waves"))
                {
                    List<List<string>> waves = JsonConvert.DeserializeObject<List<List<string>>>(JsonConvert.SerializeObject(json["waves"]));
                    model.waves = ArenaHelper.instance.MapWaves(waves, model.items, true);
                }
            }

            // A model without userInfo is ignored by PopulateOpponent, which leaves the defender
            // side empty.
            PopulateOpponent(model);
        }
    }

    private void PopulateOpponent(PVPOpponentModel opponent)
    {
        currentOpponent = opponent;

        if (currentOpponent != null && currentOpponent.userInfo != null)
        {
            if (nameText)
            {
                nameText.text = opponent.userInfo.username;
                nameText.gameObject.SetActive(true);
            }

            // Rewards depend on the opponent's tier, and an active PVP user event adds its extra
            // resources on top.
            var resourceRewards = PVPHelper.instance.GetResourceRewards(opponent.userInfo.tier);
			var userEventConfig = UserEventHelper.instance.GetActiveScheduleConfigByType(UserEventType.PVPArena);
			if (userEventConfig != null)
			{
				resourceRewards = PVPUserEventHelper.instance.AddAdditionalResourceRewards(userEventConfig.templateName, opponent.userInfo.tier, resourceRewards);
			}
			string lootItemPackLabel = PVPHelper.instance.GetLootItemPackLabel(opponent.userInfo.tier);

			defenderItems = opponent.items;
            defenderWaves = opponent.waves;
            // Each new opponent starts the view at the first wave.
            ShowWave(0);

            PopulateRewards(resourceRewards, lootItemPackLabel, null, null);
        }
    }

    public void OnAttackClick()
	{
		// Prevent attack if any wave is empty
		bool allowAttack = true;
		// numEmptySlots of 4 or more means every slot in that wave is empty. Only the first such
		// wave is reported, numbered from 1; for example, an empty index 1 shows wave "2".
		for (int i = 0; i < 3; i++)
		{
			int numEmptySlots = ArenaHelper.instance.GetNumEmptySlots(ArenaContext.Attacker, i);
			if (numEmptySlots >= 4)
			{
				DialogHelper.DisplayAlert("ArenaEmpty", new Dictionary<string, string>() { {"waveNumber", (i + 1).ToString()} }, OnAlertClose);
				allowAttack = false;
				break;
			}
		}

		if (allowAttack)
		{
			// PVP always costs 1 PVPArenaEnergy, while a campaign uses the campaign's energy type
			// and cost.
			string energyType = isPVP ? "PVPArenaEnergy" : CampaignHelper.instance.GetEnergyType(m_campaignName);
            int energyCost = isPVP ? 1 : CampaignHelper.instance.GetEnergyCost(m_campaignName);

            // Input stays disabled during the purchase; cancel re-enables it and success starts
            // the battle.
            DisableAllSelectableComponents(true, false);
            PurchaseHelper.PurchaseWithEnergy(energyType, energyCost, OnPurchaseWithEnergySuccess, OnPurchaseWithEnergyCancel);
		}
	}

	public void OnAlertClose()
	{
		// The scan repeats OnAttackClick's check, so the view jumps to the same empty wave that
		// the alert named.
		int columnIndexWithSpace = -1;
		for (int i = 0; i < 3; i++)
		{
			int numEmptySlots = ArenaHelper.instance.GetNumEmptySlots(ArenaContext.Attacker, i);
			if (numEmptySlots >= 4) { columnIndexWithSpace = i; break; }
		}

		if (columnIndexWithSpace >= 0)
		{
			ShowWave(columnIndexWithSpace);
		}
	}

	private void OnPurchaseWithEnergySuccess()
	{
        if (isPVP)
        {
            AssaultTransitionManager.instance.StartPVPArenaBattle(currentOpponent.userInfo.objectId);
        }
        else
        {
            AssaultTransitionManager.instance.StartCampaignLevel(m_campaignName, m_campaignLevel, m_campaignStars, m_campaignResourceRewards, m_campaignLoots);
        }
	}

	private void OnPurchaseWithEnergyCancel()
	{
		ReenableSelectableComponents();
	}

	private void OnGridItemClick(ExperientialItemGridItem gridItem)
	{
		OnEditWaveClick();
	}

	public void OnEditWaveClick()
	{
		// The editor is stacked, so closing it calls OnUnstack here, which saves and redraws the
		// waves.
		ArenaTeamSelectDialog arenaTeamSelectDialog = DialogManager.instance.StackDialog<ArenaTeamSelectDialog>();
		if (arenaTeamSelectDialog)
		{
			arenaTeamSelectDialog.Populate(ArenaContext.Attacker, currentWaveIndex, true);
		}
	}

	public void RefreshCurrentWave()
	{
		// The wave count of 3 is fixed in the text; for example, index 1 reads as "… 2/3".
		if (waveText)
			waveText.text = LocalizationHelper.Instance.GetText("DialogTitle_ArenaTeamSelectDialog") + " " + (currentWaveIndex + 1).ToString() + "/" + 3;

		if (attackerTabButtons != null)
		{
			for (int i = 0; i < attackerTabButtons.Count; i++)
			{
				Button button = attackerTabButtons[i];
				if (button)
				{
					ColorBlock colors = button.colors;
					if (i == currentWaveIndex)
					{
						colors.normalColor = Color.white;
					}
					else
					{
						colors.normalColor = new Color(0.5f, 0.5f, 0.5f);
					}
					button.colors = colors;
				}
			}
		}

		// The defender side is drawn before the attacker side, each with its own item list.
		List<UnitItemModel> defenderWave = defenderWaves[currentWaveIndex];
		PopulateWave(ArenaContext.Defender, defenderWave, defenderItems);

		List<UnitItemModel> attackerWave = ArenaHelper.instance.GetWave(ArenaContext.Attacker, currentWaveIndex);
		PopulateWave(ArenaContext.Attacker, attackerWave, ItemHelper.instance.GetItems());
	}

	public void ShowWave(int wave)
	{
		// Index 0 shows only Next, index 1 shows Previous and Next, and index 2 shows Previous and
		// Fight. Any other index leaves the buttons as they were.
		currentWaveIndex = wave;
		RefreshCurrentWave();

		// Show and hide buttons related to the wave
		if (currentWaveIndex == 0)
		{
			this.previousButton.gameObject.SetActive(false);
			this.nextButton.gameObject.SetActive(true);
			this.fightButton.gameObject.SetActive(false);
		}
		else if (currentWaveIndex == 1)
		{
			this.previousButton.gameObject.SetActive(true);
			this.nextButton.gameObject.SetActive(true);
			this.fightButton.gameObject.SetActive(false);
		}
		else if (currentWaveIndex == 2)
		{
			this.previousButton.gameObject.SetActive(true);
			this.nextButton.gameObject.SetActive(false);
			this.fightButton.gameObject.SetActive(true);
		}

		// The labels name the neighbouring waves numbered from 1; on index 1, Previous reads "… 1"
		// and Next reads "… 3".
		previousButtonText.text = LocalizationHelper.Instance.GetText("DialogTitle_ArenaTeamSelectDialog") + " " + (currentWaveIndex - 1 + 1);
		nextButtonText.text = LocalizationHelper.Instance.GetText("DialogTitle_ArenaTeamSelectDialog") + " " + (currentWaveIndex + 1 + 1);
	}

	public void OnNextButtonClick()
	{
		// Moves are bounded to 0 through 2, so Next on the last wave and Previous on the first do
		// nothing.
		int wave = currentWaveIndex + 1;
		if (wave < 3)
		{
			ShowWave(wave);
		}
	}

	public void OnPreviousButtonClick()
	{
		int wave = currentWaveIndex - 1;
		if (wave >= 0)
		{
			ShowWave(wave);
		}
	}

    public void OnFindNewOpponentButtonClick()
    {
        // Add cost to refresh for opponent
        if (refreshCost > 0)
        {
            // The refresh is paid in Gold, and the new opponent is requested from the delegate
            // handed to PurchaseHelper.Purchase; with no cost the request goes out directly.
            var purchase = new Dictionary<string, int>
            {
                {"Gold", refreshCost},
            };

            AnalyticsHelper.TrackEconomyEventStart("Select New Opponent", "Battle Dialog", "Select new PVP opponent");

            PurchaseHelper.Purchase(purchase, delegate ()
            {
                GetPVPOpponent(true);
            });
        }
        else
        {
            GetPVPOpponent(true);
        }
    }

    public void OnCurrentSchoolIconClick()
    {
        // The template's infoDialogOnly flag decides whether the school event opens its info
        // dialog or its menu dialog; without an active school event the click does nothing.
        UserEventScheduleConfig schoolEvent = UserEventHelper.instance.GetActiveScheduleConfigByType(UserEventType.School);
        if (schoolEvent != null)
        {
            UserEventTemplateConfig userEventTemplateConfig = UserEventHelper.instance.GetTemplateConfig(schoolEvent.templateName);
            if (userEventTemplateConfig != null)
            {
                if (userEventTemplateConfig.infoDialogOnly)
                {
                    UserEventHelper.instance.DisplayInfoDialog(schoolEvent, "Battle Dialog", true);
                }
                else
                {
                    UserEventHelper.instance.DisplayMenuDialog(schoolEvent, "Battle Dialog", true);
                }
            }
        }
    }

	private void RefreshCurrentSchoolIcon()
	{
		if (currentSchoolIcon)
		{
			UserEventTemplateConfig schoolEventTemplateConfig = null;
			UserEventScheduleConfig schoolEventScheduleConfig = UserEventHelper.instance.GetActiveScheduleConfigByType(UserEventType.School);
			if (schoolEventScheduleConfig != null)
			{
				schoolEventTemplateConfig = UserEventHelper.instance.GetTemplateConfig(schoolEventScheduleConfig.templateName);				
			}

			if (schoolEventTemplateConfig != null)
			{
				// With time remaining, the event's school sprite and the abbreviated countdown are
				// shown, but only if the timer text exists. At zero or less, or with no active
				// school event, the icon is hidden.
				int difference = PrerequisiteHelper.instance.GetEndPrerequisiteTimeLeft(schoolEventScheduleConfig.prereqs);
				if (difference > 0)
				{
					if (currentSchoolTimerText)
					{
						currentSchoolIcon.sprite = SpriteHelper.instance.GetSchoolIcon(schoolEventTemplateConfig.school);
						currentSchoolTimerText.text = TimeUtil.FormatTimeRemainingAbbrevated(difference);
						currentSchoolIcon.gameObject.SetActive(true);
					}
				}
				else
				{
					currentSchoolIcon.gameObject.SetActive(false);
				}
			}
			else
			{
				currentSchoolIcon.gameObject.SetActive(false);
			}
        }
	}
}

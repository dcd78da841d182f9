/*
 * Runs the screen where the player picks and starts a battle: either a PVP fight against an
 * opponent fetched from the server through a "GetOpponent" transaction, or a campaign level at a
 * chosen star difficulty. PopulatePVP or one of the campaign Populate methods has to run first,
 * because they set m_isPVP or the campaign fields that the accept, back, raid and difficulty
 * handlers later read. Both paths start coroutines that rebuild the attacker grid from the
 * player's squad and the defender grid from a boss plus up to three defenders, and both fill the
 * reward panel. Accepting spends energy through PurchaseHelper and, on success, hands the stored
 * opponent or campaign rewards to AssaultTransitionManager. A reward video ad can mark reward
 * tiles as boosted and count their labels up by a multiplier, while Update refreshes the school
 * event icon about once a second and the ad bonus countdown every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Parse;
using Jallatro;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class BattleSelectDialog : BaseDialog
{
    /// <summary>
    /// When true, OnBackButtonClick opens a user event, attack or campaign dialog based on the
    /// current mode, instead of calling the normal Back().
    /// </summary>
    public bool forceBackButtonToLoadCampaignDialog { get; set; }

    [Header("BattleSelectDialog")]
    public GameObject spinner;
    public UnitItemPreviewPanel unitPreview;
    public GridLayoutGroup attackerGrid;
    public GridLayoutGroup defenderGrid;
    public GameObject unitGridItemPrefab;
    public GridLayoutGroup bossRankGrid;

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
    public Image tierIcon;
    public Button tierRewardsButton;

    public Text bossNameText;

    public GameObject rewardPanel;
    public LayoutGroup rewardLayout;
    public GameObject rewardGridItemPrefab;

    public GameObject nextPanel;
    public GameObject nextCostPanel;
    public Text nextCostLabel;

    public GameObject raidPanel;
    public Text raidTicketLabel;

    public GameObject attackersPanel;
    public GameObject defendersPanel;
    public GameObject versusContainer;

    public Image currentSchoolIcon;
    public Text currentSchoolTimerText;

    public Button rewardVideoButton;
    public Text rewardVideoActiveLabel;

    /// <summary>
    /// Opponent shown in PVP mode. PopulateOpponent sets it and OnAcceptButtonClick reads it; PVP
    /// accepts are ignored until it holds userInfo.
    /// </summary>
    private PVPOpponentModel m_currentOpponent;
    /// <summary>
    /// Only PopulatePVP sets this, and nothing in this class sets it back to false, so campaign
    /// population does not switch the mode back.
    /// </summary>
    private bool m_isPVP = false;

    private string m_campaignName;
    private int m_campaignLevel;
    /// <summary>
    /// PopulateDefaultCampaignLevel clamps this to 1..3. PopulateCampaignLevel stores whatever it
    /// is given, and ToggleTabButtons treats any value other than 1 or 2 as the three-star tab.
    /// </summary>
    private int m_campaignStars = 1;
    /// <summary>
    /// Filled by PopulateCampaignRewards, and the resources again after an ad. Both are passed as
    /// they stand to StartCampaignLevel and to the raid dialog.
    /// </summary>
    private Dictionary<string, int> m_campaignResourceRewards;
    private List<LootModel> m_campaignLoots;

    /// <summary>
    /// Gold cost of asking for a new PVP opponent, taken from the player's tier config. Zero means
    /// the refresh is free and the cost panel stays hidden.
    /// </summary>
    private int m_refreshCost = 0;
    
    /// <summary>
    /// Captured once in Awake from whether the city scene has loaded. It stays false when the scene
    /// controller is not a UserCitySceneController. It switches the slide-in tweens and the versus
    /// pulse on, and shortens the squad population delay.
    /// </summary>
    private bool m_animatePanelsIn = false;
    /// <summary>
    /// The running coroutines are kept so a restart can stop the previous one first; otherwise two
    /// coroutines could fill the same grid with duplicate tiles.
    /// </summary>
    private IEnumerator m_attackerSquadCoroutine;
    private IEnumerator m_defenderSquadCoroutine;

    /// <summary>
    /// Realtime timestamp of the last school icon refresh, used in Update to throttle that refresh
    /// to about one per second.
    /// </summary>
    private float m_lastUpdateTime;

    protected override void Awake()
    {
        base.Awake();

        UserCitySceneController userCityController = GameHelper.GetSceneController() as UserCitySceneController;
        if (userCityController)
        {
            m_animatePanelsIn = userCityController.cityLoaded;
        }
        
        // The versus container and both unit panels start hidden; AnimateUnitPanel and PulseVersus
        // make them visible once units are being shown.
        if (versusContainer)
        {
            versusContainer.SetActive(false);
        }

        if (attackersPanel)
        {
            attackersPanel.SetActive(false);
        }

        if (defendersPanel)
        {
            defendersPanel.SetActive(false);
        }

        RefreshCurrentSchoolIcon();
    }

    void OnEnable()
    {
        // Picks one of three states for the ad controls: cooldown active shows only the bonus
        // label, no ad available hides both, and an available ad shows only the button. Neither
        // control is null-checked here.
        bool containAdCooldown = AdHelper.instance.isCooldownActive();
        if (containAdCooldown)
        {
            this.rewardVideoButton.gameObject.SetActive(false);
            this.rewardVideoActiveLabel.gameObject.SetActive(true);
        } else if (!containAdCooldown && !AdManager.instance.IsVideoAdAvailable())
        {
            this.rewardVideoButton.gameObject.SetActive(false);
            this.rewardVideoActiveLabel.gameObject.SetActive(false);
        } else if (!containAdCooldown && AdManager.instance.IsVideoAdAvailable())
        {
            this.rewardVideoButton.gameObject.SetActive(true);
            this.rewardVideoActiveLabel.gameObject.SetActive(false);
        }
    }

    protected void Update()
    {
        // realtimeSinceStartup ignores Time.timeScale, so the school timer keeps updating while
        // the game is paused.
        float currentTime = Time.realtimeSinceStartup;
        // Example: if the last refresh was at 10.0 s, the next one happens on the first frame
        // after 11.0 s.
        if (currentTime > m_lastUpdateTime + 1)
        {
            m_lastUpdateTime = currentTime;
            RefreshCurrentSchoolIcon();
        }

        // While the bonus label is visible, its text follows the remaining ad bonus time each
        // frame. Once the remaining time comes back null or empty, the label is swapped back for
        // the ad button.
        if (this.rewardVideoActiveLabel.gameObject.activeInHierarchy)
        {
            // Update time
            string bonusRemaining = AdHelper.instance.getBonusTimeRemaining();
            if (string.IsNullOrEmpty(bonusRemaining))
            {
                this.rewardVideoActiveLabel.gameObject.SetActive(false);
                this.rewardVideoButton.gameObject.SetActive(true);
            } else
            {
                this.rewardVideoActiveLabel.text = "Bonus: " + bonusRemaining;
            }
        }
    }

    public override void OnUnstack(bool refreshDialog = false)
    {
        base.OnUnstack(refreshDialog);
        
        // Runs when a dialog stacked on top is removed. Controls disabled for the purchase or
        // opponent fetch are re-enabled, and a refresh rebuilds only the attacker grid; defenders
        // and rewards are left as they are.
        ReenableSelectableComponents();

        if (refreshDialog)
        {
            StartAttackerSquadCoroutine();
        }
    }

    public override void OnAcceptButtonClick()
    {
        // Campaign mode always proceeds. PVP proceeds only once an opponent with user info has
        // loaded, so clicks made while the fetch is running do nothing. PVP always costs 1
        // "PVPEnergy"; the campaign energy type and cost come from CampaignHelper.
        if ((!m_isPVP) || (m_isPVP && m_currentOpponent != null && m_currentOpponent.userInfo != null))
        {
            string energyType = m_isPVP ? "PVPEnergy" : CampaignHelper.instance.GetEnergyType(m_campaignName);
            int energyCost = m_isPVP ? 1 : CampaignHelper.instance.GetEnergyCost(m_campaignName);

            // Controls stay disabled while the purchase is pending so the battle cannot be started
            // twice. Only the cancel path re-enables them; the success path goes straight into the
            // battle.
            DisableAllSelectableComponents(true);
            PurchaseHelper.PurchaseWithEnergy(energyType, energyCost, OnPurchaseWithEnergySuccess, OnPurchaseWithEnergyCancel);
        }
    }

    //Reward Video button
    public void OnRewardVideoButtonClick()
    {
        // The click is tracked even when no ad is available and nothing else happens.
        AnalyticsHelper.TrackNavAction("Reward Video Button", GetType().ToString(), string.Empty, "clicked", string.Empty);
        if (AdManager.instance.IsVideoAdAvailable())
        {
            // Plays the rewards ad
            AdManager.instance.PlayVideoAd((bool success) =>
            {
                if (success)
                {
                    // Invoke looks the method up by its name string after 0.8 s, so renaming
                    // ShowVideoAdRewardsActivated without changing this string would silently stop
                    // the bonus display.
                    Invoke("ShowVideoAdRewardsActivated", 0.8f);
                }
            });
        }
    }

    //Render the current rewards for only the bonus items
    private void ShowVideoAdRewardsActivated()
    {
        // Runs after a successful ad. In campaign mode the resource rewards are read again from
        // CampaignHelper, so the values later passed to the battle start and the raid dialog are
        // the ones read after the ad. m_campaignLoots is not re-read here.
        AdHelper.BonusTextFlyUp(this.rewardPanel);

        //Update the campaign resource rewards
        if (!m_isPVP)
        {
            bool hasCompleted = CampaignHelper.instance.HasCompletedLevel(m_campaignName, m_campaignLevel, m_campaignStars);
            m_campaignResourceRewards = CampaignHelper.instance.GetCampaignLevelResourceRewards(m_campaignName, m_campaignLevel, m_campaignStars, hasCompleted);
        }

        bool adBonusRewards = false;
        // Gets every reward tile currently under the reward layout; the same array is later handed
        // to the count-up coroutine.
        IconAndLabelBehaviour[] children = this.rewardLayout.gameObject.GetComponentsInChildren<IconAndLabelBehaviour>();
        foreach (IconAndLabelBehaviour child in children)
        {
            // Only increase the values of the ad rewards
            bool isAdBonus = child.info.Equals("adBonusEligible");
            if (!isAdBonus)
            {
                continue;
            }

            //If the add cooldown is active and we waqtched an ad, then it is activated
            if (AdHelper.instance.isCooldownActive())
            {
                child.icon.gameObject.AddComponent<ButtonShimmer>();
                child.label.color = Color.green;

                adBonusRewards = true;
            }
        }

        //Hide the add activate button
        this.rewardVideoActiveLabel.gameObject.SetActive(true);
        this.rewardVideoButton.gameObject.SetActive(false);

        if (adBonusRewards)
        {
            StartCoroutine(this.rackAdRewardText(children));
        }
    }

    private IEnumerator rackAdRewardText(IconAndLabelBehaviour[] gridItems)
    {
        // Counts each tagged numeric label up from its current value to value × multiplier, one
        // tile after another, one step per frame. A multiplier of 1 or less leaves every label
        // unchanged.
        int multiplier = AdHelper.instance.getRewardVideoBonusMultiplier();

        if (multiplier > 1)
        {
            foreach (IconAndLabelBehaviour item in gridItems)
            {
                int currentValue;
                bool isNumber = int.TryParse(item.label.text, out currentValue);
                bool isAdBonusEligible = item.info.Equals("adBonusEligible");

                // Labels that int.TryParse rejects, such as ones with separators or letter
                // suffixes, are skipped and keep their text.
                if (!isNumber || !isAdBonusEligible)
                {
                    continue;
                }

                int newValue = currentValue * multiplier;
                int delta = newValue - currentValue;
                int iterationValue = 1;

                // The step is 1 for small gains and one tenth of the gain otherwise, so a large
                // count takes about ten frames. Example: 250 × 2 gives a delta of 250 and a step
                // of 25, so the label reaches 500 in ten frames.
                if (delta > 10)
                {
                    iterationValue = (newValue - currentValue) / 10;
                }

                // Integer division can make the last step overshoot. Example: 23 × 2 gives a delta
                // of 23 and a step of 2, so the label shows 25, 27 and so on up to 47, and the
                // assignment after the loop sets it back to 46.
                while (currentValue < newValue)
                {
                    // Increment the value
                    currentValue += iterationValue;
                    item.label.text = currentValue.ToString();

                    // Yield for end of frame
                    yield return new WaitForEndOfFrame();
                }

                // Update the value with the exact number again
                item.label.text = newValue.ToString();
            }
        }
    }

    private void HideFires()
    {
        // Fire effects are turned off on every back path before the dialog changes.
        if (leftFirePFX)
        {
            leftFirePFX.gameObject.SetActive(false);
        }
        if (rightFirePFX)
        {
            rightFirePFX.gameObject.SetActive(false);
        }
    }

    private void OnPurchaseWithEnergySuccess()
    {
        // The mode decides which battle starts. The campaign battle receives the rewards and loots
        // last stored by PopulateCampaignRewards or by the ad refresh.
        if (m_isPVP)
        {
            AssaultTransitionManager.instance.StartPVPBattle(m_currentOpponent.userInfo.objectId);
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

    //OnTierRewardsButtonClick
    public void OnTierRewardsButtonClick()
    {
        // Stacks the tier rewards dialog on top, so this dialog stays underneath.
        DialogManager.instance.StackDialog<PVPTierRewardsDialog>();
    }

    //OnClick
    public void OnOneStarTabButtonClick()
    {
        ChangeDifficulty(1);
    }

    //OnClick
    public void OnTwoStarTabButtonClick()
    {
        ChangeDifficulty(2);
    }

    //OnClick
    public void OnThreeStarTabButtonClick()
    {
        ChangeDifficulty(3);
    }

    private void ChangeDifficulty(int newStars)
    {
        // Choosing the tab that is already selected returns early and avoids rebuilding the whole
        // level display.
        if (m_campaignStars == newStars)
        {
            // Do nothing, you're already there!
            return;
        }

        m_campaignStars = newStars;
        // The tabs are updated before repopulating. PopulateDefaultCampaignLevel then clamps the
        // value and restarts both unit coroutines and the rewards for the new difficulty.
        ToggleTabButtons();

        if (!string.IsNullOrEmpty(m_campaignName))
        {
            PopulateDefaultCampaignLevel(m_campaignName, m_campaignLevel, m_campaignStars);
        }
    }

    private void ToggleTabButtons()
    {
        // Exactly one tab ends up selected. Values other than 1 or 2 (for example 0 or 5) select
        // the three-star tab.
        var activeButton = (m_campaignStars == 1) ? oneStarButton :
                           (m_campaignStars == 2) ? twoStarButton :
                           threeStarButton;

        if (oneStarButton)
        {
            oneStarButton.selected = (oneStarButton == activeButton);
        }
        if (twoStarButton)
        {
            twoStarButton.selected = (twoStarButton == activeButton);
        }
        if (threeStarButton)
        {
            threeStarButton.selected = (threeStarButton == activeButton);
        }
    }

    //OnClick
    public void OnNewOpponentButtonClick()
    {
        // A paid refresh asks for the new opponent only from the purchase success callback; a free
        // refresh asks straight away. Both pass refresh = true to the transaction.
        if (m_refreshCost > 0)
        {
            var costs = new Dictionary<string, int>
            {
                {"Gold", m_refreshCost}
            };

            AnalyticsHelper.TrackEconomyEventStart("Select New Opponent", "Battle Dialog", "Select new PVP opponent", null);
            PurchaseHelper.Purchase(costs, () => { GetOpponent(true); });
        }
        else
        {
            GetOpponent(true);
        }
    }

    //OnRaidButtonClick
    public void OnRaidButtonClick()
    {
        // Uses the stored campaign values. The raid panel holding this button is only shown for
        // campaign levels already completed at the selected difficulty.
        RaidHelper.instance.ShowRaidDialog(m_campaignName, m_campaignLevel, m_campaignStars, m_campaignResourceRewards, m_campaignLoots);
    }

    //OnBackButtonClick
    public override void OnBackButtonClick()
    {
        HideFires();

        if (forceBackButtonToLoadCampaignDialog)
        {
            // See if this is a user event, and if so, show the user event child dialog
            CampaignConfig campaignConfig = !string.IsNullOrEmpty(m_campaignName) ? CampaignHelper.instance.GetCampaignConfig(m_campaignName) : null;
            // For a campaign tied to a user event, this dialog closes and the event's level select
            // is stacked, filled with the active schedule for that event template and "city".
            if (campaignConfig != null && !string.IsNullOrEmpty(campaignConfig.userEventName))
            {
                Close();
                var v = DialogManager.instance.StackDialog<CampaignUserEventLevelSelectDialog>();
                if (v)
                {
                    v.Populate(UserEventHelper.instance.GetActiveScheduleConfigByTemplateName(campaignConfig.userEventName), "city");
                }
            }
            else if (m_isPVP)
            {
                // PVP goes back to the attack dialog after closing this one.
                Close();
                DialogManager.instance.DisplayDialog<AttackDialog>();
            }
            else
            {
                // Any other campaign opens the campaign dialog with "campaign_default"; this
                // branch calls no Close() of its own.
                CampaignDialog v = DialogManager.instance.DisplayDialog<CampaignDialog>();
                if (v)
                {
                    v.Populate("campaign_default");
                }
            }
        }
        else
        {
            // Normal dialog stack navigation when the forced behaviour is off.
            Back();    
        }
    }

    //PopulatePVP
    public void PopulatePVP()
    {
        // Switches the dialog into PVP mode: PVP energy bar, no star tabs, and the refresh cost
        // for the player's current tier.
        m_isPVP = true;

        if (energyBar)
        {
            energyBar.Populate("PVPEnergy");
        }
        if (campaignStarButtons)
        {
            campaignStarButtons.SetActive(false);
        }

        //Set the refresh gold cost
        PVPTierConfig config = PVPHelper.instance.GetTierConfig(PVPHelper.instance.GetTier());
        // When the tier has no config, m_refreshCost keeps its previous value, which is 0 on a new
        // dialog.
        if (config != null)
        {
            m_refreshCost = config.refreshCost;
        }
        
        if (m_refreshCost > 0)
        {
            // nextCostLabel is written only for a positive cost, and it is the one control here
            // used without a null check.
            nextCostLabel.text = StringUtil.AddCommasAtThousands(m_refreshCost);
        }
        if (nextCostPanel)
        {
            nextCostPanel.gameObject.SetActive(m_refreshCost > 0);
        }
        
        // The attacker grid starts filling at once while the opponent is fetched asynchronously;
        // GetOpponent clears the opponent side and shows the spinner.
        StartAttackerSquadCoroutine();
        GetOpponent();
    }

    void StartAttackerSquadCoroutine()
    {
        if (m_attackerSquadCoroutine != null)
        {
            // The previous population coroutine is stopped so a new one never runs alongside it on
            // the same grid.
            StopCoroutine(m_attackerSquadCoroutine);
            m_attackerSquadCoroutine = null;
        }

        m_attackerSquadCoroutine = PopulateSquadUnits();
        StartCoroutine(m_attackerSquadCoroutine);
    }

    void StartDefenderSquadCoroutine(UnitItemModel bossUnitModel, List<UnitItemModel> defenderModels)
    {
        if (m_defenderSquadCoroutine != null)
        {
            StopCoroutine(m_defenderSquadCoroutine);
            m_defenderSquadCoroutine = null;
        }

        m_defenderSquadCoroutine = PopulateDefenderUnits(bossUnitModel, defenderModels);
        StartCoroutine(m_defenderSquadCoroutine);
    }

    //PopulateCampaignLevelForNextDifficulty
    public void PopulateCampaignLevelForNextDifficulty(string campaignName, int campaignLevel)
    {
        // Opens the level at one star above what has been earned, clamped to 1..3. Example: 0
        // earned opens the 1-star level, 1 earned opens 2-star, and 3 earned asks for 4, which is
        // clamped to 3.
        int starsEarnedOnLevel = CampaignHelper.instance.GetStarsEarnedOnLevel(campaignName, campaignLevel);
        PopulateDefaultCampaignLevel(campaignName, campaignLevel, starsEarnedOnLevel + 1);
    }

    //PopulateDefaultCampaignLevel
    public void PopulateDefaultCampaignLevel(string campaignName, int campaignLevel, int campaignStars)
    {
        // Example: 0 becomes 1 and 5 becomes 3.
        campaignStars = Mathf.Clamp(campaignStars, 1, 3);

        PopulateCampaignLevel(campaignName, campaignLevel, campaignStars);
    }

    //PopulateCampaignLevel
    public void PopulateCampaignLevel(string campaignName, int campaignLevel, int campaignStars)
    {
        // No clamping happens here, so direct callers need to pass a star count of 1 to 3
        // themselves.
        m_campaignName = campaignName;
        m_campaignLevel = campaignLevel;
        m_campaignStars = campaignStars;

        // The spinner and the PVP tier controls are hidden because campaign levels have no
        // opponent tier.
        if (spinner)
        {
            spinner.SetActive(false);
        }
        if (tierPanel)
        {
            tierPanel.SetActive(false);
        }
        if (tierRewardsButton)
        {
            tierRewardsButton.gameObject.SetActive(false);
        }

        CampaignConfig campaignConfig = CampaignHelper.instance.GetCampaignConfig(m_campaignName);
        // With no config for the name, only RefreshNextAndRaidPanel runs below, and the grids and
        // rewards keep whatever they showed before.
        if (campaignConfig != null)
        {
            bool isUserEvent = !string.IsNullOrEmpty(campaignConfig.userEventName);

            if (nameText)
            {
                nameText.text = CampaignHelper.instance.GetCampaignLevelDisplayName(m_campaignName, m_campaignLevel, m_campaignStars);
                nameText.gameObject.SetActive(true);
            }
            if (energyBar)
            {
                energyBar.Populate(campaignConfig.energyType);
            }

            //Destroy all preivous children
            GameObjectUtil.DestroyChildren(bossRankGrid.gameObject);

            // Stars earned on the level, independent of the difficulty being viewed. They drive
            // the star row, the tab locks and the fire effect.
            int starsEarnedOnLevel = CampaignHelper.instance.GetStarsEarnedOnLevel(m_campaignName, m_campaignLevel);
            int maxStars = CampaignHelper.instance.GetStarsPerLevel(m_campaignName);
            if (bossRankGrid && pveStar && pveStarEmpty)
            {
                if (isUserEvent)
                {
                    bossRankGrid.gameObject.SetActive(false);
                }
                else
                {
                    // One icon per star the level offers: filled for each earned star, empty for
                    // the rest. Example: 3 stars offered and 2 earned gives full, full, empty.
                    // pveStar and pveStarEmpty act as templates that are cloned.
                    for (int i = 1; i <= maxStars; ++i)
                    {
                        //Check if the rank should be full or empty
                        GameObject isStarPrefeb = starsEarnedOnLevel >= i ? pveStar.gameObject : pveStarEmpty.gameObject;
                        GameObject rankObject = UIUtil.AddChild(bossRankGrid.gameObject, isStarPrefeb);
                        rankObject.SetActive(true);
                    }

                    bossRankGrid.gameObject.SetActive(true);
                }
            }

            if (campaignStarButtons)
            {
                if (isUserEvent)
                {
                    if (campaignStarButtons)
                    {
                        campaignStarButtons.SetActive(false);
                    }
                }
                else
                {
                    // A level never cleared hides the tabs and shows the fire effect, so the
                    // difficulty cannot be changed from here. leftFirePFX is not null-checked on
                    // these two paths.
                    if (starsEarnedOnLevel < 1)
                    {
                        leftFirePFX.SetActive(true);
                        campaignStarButtons.SetActive(false);
                    }
                    else
                    {
                        leftFirePFX.SetActive(false);
                        campaignStarButtons.SetActive(true);

                        if (twoStarButton)
                        {
                            // Two stars unlock once one star is earned, which always holds in this
                            // branch; three stars unlock once two are earned. A tab that is not
                            // interactable is also marked locked.
                            twoStarButton.interactable = (starsEarnedOnLevel >= 1);
                            twoStarButton.locked = !twoStarButton.interactable;
                        }
                        if (threeStarButton)
                        {
                            threeStarButton.interactable = (starsEarnedOnLevel >= 2);
                            threeStarButton.locked = !threeStarButton.interactable;
                        }

                        ToggleTabButtons();
                    }
                }
            }

            StartAttackerSquadCoroutine();
            PopulateCampaignRewards();

            // Level contents for the selected difficulty. A null result means no level data exists
            // for this name and level.
            ItemModelList itemModelList = CampaignHelper.instance.GetCampaignLevelItems(m_campaignName, m_campaignLevel, m_campaignStars, true);
            if (itemModelList != null)
            {
                UnitItemModel bossUnitModel = ItemHelper.instance.GetBoss(itemModelList);
                List<UnitItemModel> defenders = ItemHelper.instance.GetDefenders(itemModelList);

                if (bossUnitModel != null)
                {
                    // The boss is removed so it is not listed again among the defenders;
                    // PopulateDefenderUnits also skips any entry with the boss's objectId.
                    defenders.Remove(bossUnitModel);
                }

                StartDefenderSquadCoroutine(bossUnitModel, defenders);
            }
            else
            {
                //Return to campaign map
                DialogManager.instance.CloseCurrentDialog();
                DialogHelper.DisplayAlert("No Level Found", "We don't have a level called campaign_level/" + m_campaignName + "_level_" + m_campaignLevel, null, false);
            }
        }

        // Runs in every case, so the raid panel matches the level and difficulty just shown.
        RefreshNextAndRaidPanel();
    }

    private void PopulateCampaignRewards()
    {
        // Whether this difficulty has already been completed is passed to both reward lookups. The
        // loot tile shows only the loot count, and a null or empty loot list yields a null label,
        // so no loot tile is drawn.
        bool hasCompleted = CampaignHelper.instance.HasCompletedLevel(m_campaignName, m_campaignLevel, m_campaignStars);
        m_campaignResourceRewards = CampaignHelper.instance.GetCampaignLevelResourceRewards(m_campaignName, m_campaignLevel, m_campaignStars, hasCompleted);
        m_campaignLoots = CampaignHelper.instance.GetCampaignLevelLoots(m_campaignName, m_campaignLevel, m_campaignStars, hasCompleted);

        string lootLabel = m_campaignLoots != null && m_campaignLoots.Count > 0 ? m_campaignLoots.Count.ToString() : null;

        PopulateRewards(m_campaignResourceRewards, lootLabel);
    }

    //AnimateUnitPanel
    private void AnimateUnitPanel(GameObject panel, bool fromLeft)
    {
        // Without animation the panel and the versus marker appear at once. With animation the
        // panel is moved 700 units off its anchored position, to the left for attackers and to the
        // right for defenders, then tweened back over 0.3 s after a 0.5 s delay. Example: an
        // attacker panel at x = 0 starts at x = -700.
        panel.SetActive(true);
        if (!m_animatePanelsIn)
        {
            versusContainer.SetActive(true);
            return;
        }

        RectTransform r = panel.GetComponent<RectTransform>();
        Vector2 p = r.anchoredPosition;

        float buffer = 700;
        if (fromLeft)
        {
            buffer *= -1;
        }

        Vector2 s = new Vector2(p.x + buffer, p.y);
        r.anchoredPosition = s;

        // Cancelling earlier tweens on the panel first makes a restart slide from the offset start
        // instead of fighting a tween still running.
        LeanTween.cancel(r.gameObject);
        LTDescr descr = LeanTween.move(r, (Vector3)p, 0.3f).setDelay(0.5f);

        // Only the attacker tween triggers PulseVersus, so in animated mode the versus marker
        // appears when the attackers land.
        if (fromLeft)
        {
            descr.onComplete = PulseVersus;
        }
    }

    //PulseVersus
    private void PulseVersus()
    {
        // The marker scales to 1.5 times its current size over 0.1 s, then back over another 0.1 s
        // that starts after a 0.1 s delay. The start scale is read at call time.
        if (!m_animatePanelsIn)
        {
            return;
        }

        if (versusContainer)
        {
            versusContainer.SetActive(true);

            float duration = 0.2f;
            Vector3 start = versusContainer.transform.localScale;
            Vector3 end = 1.5f * start;

            LeanTween.cancel(versusContainer);
            LeanTween.value(versusContainer, start, end, duration / 2).
                setOnUpdate(delegate (Vector3 tweenValue) { versusContainer.transform.localScale = tweenValue; }).
                setEase(LeanTweenType.easeOutQuad);
            LeanTween.value(versusContainer, end, start, duration / 2).
                setOnUpdate(delegate (Vector3 tweenValue) { versusContainer.transform.localScale = tweenValue; }).
                setEase(LeanTweenType.easeOutQuad).
                setDelay(duration / 2);
        }
    }

    //PopulateSquadUnits
    private IEnumerator PopulateSquadUnits()
    {
        // The grid is cleared at once, but tiles are added only after a short wait: 0.1 s, or 0.05
        // s when the panels animate in.
        if (attackersPanel)
        {
            AnimateUnitPanel(attackersPanel, true);
        }

        GameObjectUtil.DestroyChildren(attackerGrid.gameObject);

        float yieldTime = 0.1f;
        if (m_animatePanelsIn)
        {
            yieldTime = 0.05f;
        }

        yield return new WaitForSeconds(yieldTime);

        UnitItemModel[] squadUnitModels = MonoBehaviourSingleton<SquadManager>.instance.GetSquadUnitModels();
        foreach (UnitItemModel squadUnitModel in squadUnitModels)
        {
            // Empty squad slots come back as null and are skipped, so the grid shows only the
            // filled slots.
            if (squadUnitModel != null)
            {
                var attackerGridItem = UIUtil.AddChild(attackerGrid.gameObject, unitGridItemPrefab);
                var attackerItem = attackerGridItem.GetComponent<ExperientialItemGridItem>();
                attackerItem.Populate(squadUnitModel);
                attackerItem.isAddable = false;
                attackerItem.isRemoveable = false;

                // Until the basic tutorials are done, attacker tiles cannot be clicked and lose
                // their button transition. Afterwards, clicking any tile opens the squad dialog.
                if (MonoBehaviourSingleton<FTUEManager>.instance.AreAllBasicFTUEsDone())
                {
                    attackerItem.clickAction = ExperientialItemGridItem.Action.Callback;
                    attackerItem.clickListeners += OnGridItemClick;
                }
                else
                {
                    attackerItem.clickAction = ExperientialItemGridItem.Action.None;

                    var attackerButton = attackerItem.GetComponent<Button>();
                    if (attackerButton != null)
                    {
                        attackerButton.transition = Selectable.Transition.None;
                        attackerItem.interactable = false;
                    }
                }
            }
        }
    }   

    private void OnGridItemClick(ExperientialItemGridItem gridItem)
    {
        // The clicked tile is ignored; every attacker tile opens the same squad dialog.
        DialogManager.instance.StackDialog<SquadDialog>();
    }
    
    //PopulateDefenderUnits
    private IEnumerator PopulateDefenderUnits(UnitItemModel bossUnitModel, List<UnitItemModel> defenderUnitModels)
    {
        // The boss name and preview update at once, but the old defender tiles are cleared only
        // after the 0.1 s wait. The boss tile comes first, followed by the defenders.
        bossNameText.text = string.Empty;
        unitPreview.Clear();
        unitPreview.gameObject.SetActive(true);
        if (bossUnitModel != null)
        {
            bossNameText.text = LocalizationHelper.Instance.GetItemName(bossUnitModel.name);
            unitPreview.Populate(bossUnitModel, false, "SwapIn");
        }

        if (defendersPanel)
        {
            AnimateUnitPanel(defendersPanel, false);
        }

        float yieldTime = 0.1f;
        yield return new WaitForSeconds(yieldTime);

        GameObjectUtil.DestroyChildren(defenderGrid.gameObject);
        defenderGrid.gameObject.SetActive(true);

        if (bossUnitModel != null)
        {
            var defenderGridItem = UIUtil.AddChild(defenderGrid.gameObject, unitGridItemPrefab);
            var defenderItem = defenderGridItem.GetComponent<ExperientialItemGridItem>();
            defenderItem.Populate(bossUnitModel);
            defenderItem.isAddable = false;
            defenderItem.isRemoveable = false;
            defenderItem.clickAction = ExperientialItemGridItem.Action.None;

            var defenderButton = defenderItem.GetComponent<Button>();
            if (defenderButton != null)
            {
                defenderButton.transition = Selectable.Transition.None;
                defenderItem.interactable = false;
            }
        }

        if (defenderUnitModels != null)
        {
            //Sort the defender list
            defenderUnitModels.Sort();

            // Counts only tiles actually added. Nulls, units without a buildingObjectId and the
            // boss are skipped without using the cap. At most three defenders join the boss, so
            // five eligible units show only the first three after sorting.
            int hardCap = 3;
            foreach (UnitItemModel defenderUnitModel in defenderUnitModels)
            {
                if (defenderUnitModel != null &&
                    !string.IsNullOrEmpty(defenderUnitModel.buildingObjectId) &&
                    (bossUnitModel == null || defenderUnitModel.objectId != bossUnitModel.objectId))
                {
                    var defenderGridItem = UIUtil.AddChild(defenderGrid.gameObject, unitGridItemPrefab);
                    var defenderItem = defenderGridItem.GetComponent<ExperientialItemGridItem>();
                    defenderItem.Populate(defenderUnitModel);
                    defenderItem.isAddable = false;
                    defenderItem.isRemoveable = false;
                    defenderItem.clickAction = ExperientialItemGridItem.Action.None;

                    var defenderButton = defenderItem.GetComponent<Button>();
                    if (defenderButton != null)
                    {
                        defenderButton.transition = Selectable.Transition.None;
                        defenderItem.interactable = false;
                    }

                    hardCap--;
                    if (hardCap <= 0)
                    {
                        break;
                    }
                }
            }
        }
    }

    //PopulateRewards
    private void PopulateRewards(
        Dictionary<string, int> resources,
        string lootLabel = null,
        string pvpMedalLabel = null,
        string userTournamentPointsLabel = null)
    {
        // Rebuilds the reward tiles in this order: loot, each positive resource, PVP medals,
        // tournament points. Loot and resource tiles show as boosted when the ad cooldown is
        // active; otherwise they are tagged "adBonusEligible" so ShowVideoAdRewardsActivated can
        // boost them later.
        if (rewardPanel)
        {
            rewardPanel.gameObject.SetActive(true);
        }

        if (rewardLayout)
        {
            GameObjectUtil.DestroyChildren(rewardLayout.gameObject);

            if (rewardGridItemPrefab)
            {
                if (!string.IsNullOrEmpty(lootLabel))
                {
                    var loot = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab);
                    var lootItem = loot.GetComponent<IconAndLabelBehaviour>();
                    lootItem.labelText = lootLabel;
                    lootItem.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/resources/LootIcon");
                    if (AdHelper.instance.isCooldownActive())
                    {
                        lootItem.icon.gameObject.AddComponent<ButtonShimmer>();
                        lootItem.label.color = Color.green;
                    } else
                    {
                        lootItem.info = "adBonusEligible";
                    }
                }

                if (resources != null)
                {
                    foreach (string resourceType in resources.Keys)
                    {
                        int amount = resources[resourceType];
                        // Resources with zero or negative amounts get no tile.
                        if (amount > 0)
                        {
                            var res = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab);
                            var resItem = res.GetComponent<IconAndLabelBehaviour>();
                            // Labels use AbbreviateNumber, and rackAdRewardText later skips any
                            // label that does not parse as a plain integer.
                            resItem.labelText = StringUtil.AbbreviateNumber(amount);
                            resItem.iconSprite = SpriteHelper.instance.GetResourceIconSprite(resourceType);
                            
                            if (AdHelper.instance.isCooldownActive())
                            {
                                resItem.icon.gameObject.AddComponent<ButtonShimmer>();
                                resItem.label.color = Color.green;
                            } else
                            {
                                resItem.info = "adBonusEligible";
                            }
                        }
                    }
                }

                // The medal and tournament tiles are never tagged or highlighted for the ad bonus.
                if (!string.IsNullOrEmpty(pvpMedalLabel))
                {
                    var pvpMedal = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab);
                    var pvpMedalItem = pvpMedal.GetComponent<IconAndLabelBehaviour>();
                    pvpMedalItem.labelText = LocalizationHelper.Instance.GetText("BattleSelectDialog_MedalRewardCount", new Dictionary<string, string> { { "medals", pvpMedalLabel } });
                    pvpMedalItem.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/campaign/PVPMedalIcon");
                }
                if (!string.IsNullOrEmpty(userTournamentPointsLabel))
                {
                    var pvpMedal = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab);
                    var pvpMedalItem = pvpMedal.GetComponent<IconAndLabelBehaviour>();
                    pvpMedalItem.labelText = userTournamentPointsLabel;
                    pvpMedalItem.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/campaign/UserTournamentIcon");
                }
            }
        }
    }

    private void GetOpponent(bool refresh = false)
    {
        //Clear everything
        if (nameText)
        {
            nameText.text = string.Empty;
        }
        if (tierText)
        {
            tierText.text = string.Empty;
            if (tierPanel)
            {
                tierPanel.SetActive(false);
            }
        }
        if (tierRewardsButton)
        {
            tierRewardsButton.gameObject.SetActive(false);
        }

        if (bossNameText)
        {
            bossNameText.text = string.Empty;
        }
        if (unitPreview)
        {
            unitPreview.Clear();
        }

        if (defenderGrid)
        {
            GameObjectUtil.DestroyChildren(defenderGrid.gameObject);
        }
        if (rewardLayout)
        {
            GameObjectUtil.DestroyChildren(rewardLayout.gameObject);
        }
        if (rewardPanel)
        {
            rewardPanel.gameObject.SetActive(false);
        }

        // Runs after the clearing so the next panel follows the defender grid's current active
        // state.
        RefreshNextAndRaidPanel();
        DisableAllSelectableComponents();
        
        //Show status
        if (spinner)
        {
            spinner.SetActive(true);
        }
        
        Dictionary<string, object> p = new Dictionary<string, object> { { "refresh", refresh } };
        Transaction t = new Transaction("GetOpponent", p, OnGetOpponentResult);
        if (refresh)
        {
            // Only refresh requests set BeforeSuccess metadata validation; the first fetch keeps
            // the transaction's default.
            t.metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess;
        }

        MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(t);
    }

    private void OnGetOpponentResult(TransactionResult result)
    {
        // Unity's overloaded equality makes this false once the dialog object has been destroyed,
        // so a late transaction result is ignored.
        if (this != null)
        {
            if (result.isWarning)
            {
                // A warning result clears the whole dialog stack instead of showing an opponent.
                DialogManager.instance.ClearDialogStack();
            }
            else
            {
                ReenableSelectableComponents();

                //Hide spinner
                if (spinner)
                {
                    spinner.SetActive(false);
                }

                PVPOpponentModel opponent = new PVPOpponentModel();
                Dictionary<string, object> resultData = result.data as Dictionary<string, object>;

                if (resultData != null)
                {
                    if (resultData.ContainsKey("user"))
                    {
                        // The loose user dictionary is serialized to JSON and read back as
                        // UserInfoModel with Newtonsoft, which converts its fields by name.
                        opponent.userInfo = Newtonsoft.Json.JsonConvert.DeserializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(resultData["user"]), typeof(UserInfoModel)) as UserInfoModel;
                    }

                    // Two result shapes are accepted: a full "items" list, or a separate "keep"
                    // object plus a "defenders" list. In the second shape, entries that do not map
                    // to a UnitItemModel are dropped.
                    if (resultData.ContainsKey("items"))
                    {
                        opponent.items = new ItemModelList();
                        List<object> itemParseObjects = resultData["items"] as List<object>;
                        opponent.items.AddItems(ParseUtil.GetItemModels(itemParseObjects));
                    }
                    else
                    {
                        if (resultData.ContainsKey("keep"))
                        {
                            ParseObject keepObject = resultData["keep"] as ParseObject;
                            opponent.keepModel = ParseUtil.GetItemModel(keepObject) as BuildingItemModel;
                        }

                        if (resultData.ContainsKey("defenders"))
                        {
                            opponent.defenderModels = new List<UnitItemModel>();
                            List<object> unitParseObjects = resultData["defenders"] as List<object>;
                            if (unitParseObjects != null)
                            {
                                foreach (ParseObject unitParseObject in unitParseObjects)
                                {
                                    UnitItemModel unitModel = ParseUtil.GetItemModel(unitParseObject) as UnitItemModel;
                                    if (unitModel != null)
                                    {
                                        opponent.defenderModels.Add(unitModel);
                                    }
                                }
                            }
                        }
                    }

                    // Runs only when the result data is a dictionary. Otherwise the spinner is
                    // hidden and the opponent side stays empty, with the controls re-enabled.
                    PopulateOpponent(opponent);
                }
            }
        }
    }

    //GetOpponentName
    public string GetOpponentName()
    {
        // Returns null until an opponent with user info has been loaded.
        string name = null;
        if (m_currentOpponent != null && m_currentOpponent.userInfo != null)
        {
            name = m_currentOpponent.userInfo.username;
        }

        return name;
    }

    //PopulateOpponent
    private void PopulateOpponent(PVPOpponentModel opponent)
    {
        // Stored even when userInfo is missing; in that case nothing else is drawn and accepting
        // stays blocked.
        m_currentOpponent = opponent;

        if (m_currentOpponent != null && m_currentOpponent.userInfo != null)
        {
            if (nameText)
            {
                nameText.text = opponent.userInfo.username;
                nameText.gameObject.SetActive(true);
            }
            if (tierPanel)
            {
                tierPanel.SetActive(true);
            }
            if (tierText)
            {
                string label = PVPHelper.instance.GetTierText(opponent.userInfo.tier);
                tierText.text = LocalizationHelper.Instance.GetText(
                    "BattleSelectDialog_Tier",
                    new Dictionary<string, string> { { "tier", label } }
                    );
            }
            if (tierIcon)
            {
                tierIcon.sprite = PVPHelper.instance.GetTierIcon(opponent.userInfo.tier);
            }
            if (tierRewardsButton)
            {
                tierRewardsButton.gameObject.SetActive(true);
            }

            UnitItemModel bossUnitModel = null;
            List<UnitItemModel> defenderUnitModels = null;
            // The boss comes from the item list through ItemHelper, or from the defender whose
            // buildingObjectId matches the keep's objectId. PVPHelper's default boss is used when
            // neither finds one.
            if (opponent.items != null)
            {
                bossUnitModel = ItemHelper.instance.GetBoss(opponent.items);
                defenderUnitModels = ItemHelper.instance.GetDefenders(opponent.items);
            }
            else
            {
                foreach (UnitItemModel unitModel in opponent.defenderModels)
                {
                    if (unitModel != null && unitModel.buildingObjectId == opponent.keepModel.objectId)
                    {
                        bossUnitModel = unitModel;
                        break;
                    }
                }

                defenderUnitModels = opponent.defenderModels;
            }

            if (bossUnitModel == null)
            {
                bossUnitModel = PVPHelper.instance.GetDefaultBoss();
            }

            StartDefenderSquadCoroutine(bossUnitModel, defenderUnitModels);

            // Resource rewards depend on the opponent's tier and are increased when a PVP user
            // event is active.
            Dictionary<string, int> resources = PVPHelper.instance.GetResourceRewards(opponent.userInfo.tier);

            //Boost the reward if it's a PVP for a user event
            UserEventScheduleConfig scheduleConfig = UserEventHelper.instance.GetActiveScheduleConfigByType(UserEventType.PVP);
            if (scheduleConfig != null)
            {
                resources = PVPUserEventHelper.instance.AddAdditionalResourceRewards(scheduleConfig.templateName, opponent.userInfo.tier, resources);
            }

            string lootLabel = PVPHelper.instance.GetLootItemPackLabel(opponent.userInfo.tier);
            int medalsForNextWin = PVPHelper.instance.GetMedalsForNextWin();
            // More than one medal uses the localized streak text with the count; otherwise the
            // bare count is shown. Example: 3 gives the streak text and 1 gives "1". Even "0" is
            // non-empty, so the medal tile is always drawn.
            string pvpMedalLabel = medalsForNextWin > 1 ? LocalizationHelper.Instance.GetPrefixedText("Streak", "DialogLabel_", new Dictionary<string, string> { { "medals", medalsForNextWin.ToString() } }) : medalsForNextWin.ToString();

            string userTournamentPointsLabel = null;
            // The tournament tile is added only while the current user is in a user tournament.
            if (UserTournamentHelper.instance.IsCurrentUserInUserTournament())
            {
                userTournamentPointsLabel = UserTournamentHelper.instance.GetUserTournamentPointsForWin().ToString();
            }

            PopulateRewards(resources, lootLabel, pvpMedalLabel, userTournamentPointsLabel);

            RefreshNextAndRaidPanel();
        }
    }

    private void RefreshNextAndRaidPanel()
    {
        // The next opponent panel shows only in PVP and only while the defender grid is active.
        // That state is read when this runs, and the defender coroutine activates the grid only
        // after its 0.1 s wait.
        if (nextPanel != null)
        {
            if (!m_isPVP)
            {
                nextPanel.SetActive(false);
            }
            else
            {
                nextPanel.SetActive(defenderGrid.gameObject.activeSelf);
            }
        }

        // The raid panel shows only in campaign mode for a level already completed at the selected
        // stars, and then shows the player's current RaidTickets count.
        if (raidPanel != null)
        {
            if (m_isPVP)
            {
                raidPanel.SetActive(false);
            }
            else
            {
                if (!string.IsNullOrEmpty(m_campaignName) && CampaignHelper.instance.HasCompletedLevel(m_campaignName, m_campaignLevel, m_campaignStars))
                {
                    raidPanel.SetActive(true);
                }
                else
                {
                    raidPanel.SetActive(false);
                }

                if (raidPanel.activeSelf && raidTicketLabel != null)
                {
                    raidTicketLabel.text = ResourceHelper.instance.GetAmount("RaidTickets").ToString();
                }
            }
        }
    }

    //OnCurrentSchoolIconClick
    public void OnCurrentSchoolIconClick()
    {
        // Opens the active school event's info dialog when its template is info-only, and its menu
        // dialog otherwise. Nothing happens without an active school event and template.
        UserEventScheduleConfig scheduleConfig = UserEventHelper.instance.GetActiveScheduleConfigByType(UserEventType.School);
        if (scheduleConfig != null)
        {
            UserEventTemplateConfig templateConfig = UserEventHelper.instance.GetTemplateConfig(scheduleConfig.templateName);
            if (templateConfig != null)
            {
                if (templateConfig.infoDialogOnly)
                {
                    UserEventHelper.instance.DisplayInfoDialog(scheduleConfig, "Battle Dialog", true);
                }
                else
                {
                    UserEventHelper.instance.DisplayMenuDialog(scheduleConfig, "Battle Dialog", true);
                }
            }
        }
    }

    private void RefreshCurrentSchoolIcon()
    {
        // The icon shows the school sprite and an abbreviated countdown while an active school
        // event has time left. It is hidden when there is no event, no template or no time left.
        // If time remains but there is no timer text, the icon is left as it was.
        if (currentSchoolIcon)
        {
            UserEventTemplateConfig templateConfig = null;
            UserEventScheduleConfig scheduleConfig = UserEventHelper.instance.GetActiveScheduleConfigByType(UserEventType.School);
            if (scheduleConfig != null)
            {
                templateConfig = UserEventHelper.instance.GetTemplateConfig(scheduleConfig.templateName);
            }

            if (templateConfig != null)
            {
                int timeRemaining = PrerequisiteHelper.instance.GetEndPrerequisiteTimeLeft(scheduleConfig.prereqs);
                if (timeRemaining > 0)
                {
                    if (currentSchoolTimerText)
                    {
                        currentSchoolIcon.sprite = SpriteHelper.instance.GetSchoolIcon(templateConfig.school);
                        currentSchoolTimerText.text = TimeUtil.FormatTimeRemainingAbbrevated(timeRemaining);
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

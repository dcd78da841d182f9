/*
 * Shows the VIP membership screen: Populate reads the tier count, the current tier, the player's
 * points and the bundle prices from VIPHelper and fills the labels. RefreshBonuses then shows the
 * bonuses of the tier held in m_currentTier, which the previous and next buttons step through
 * between 1 and m_numTiers. RefreshTimer switches between the activate button and the
 * remaining-time panel, and Update re-runs it about once a second. Activating starts an in-app
 * purchase through IAPManager; m_purchaseInvoked blocks repeat clicks until OnBuyIAPComplete
 * clears it and stacks a reveal dialog for any loot.
 */
using System.Collections;
using System.Collections.Generic;
using Jallatro.Data.Entry;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class VIPDialog : BaseDialog
{
    public Text currentTierNameText;
    public Text currentTierNumberText;
    public Text nextTierNameText;
    public ProgressBarBehaviour progressBar;
    public Button previousButton;
    public Button nextButton;
    
    public Text bonusesTierNameText;
    public Text bonusesTierNumberText;
    public Text bonusesTierCountText;
    public Text bonusesText;
    
    public Text statusText;
    public Button activateButton;
    public Text costText;
    public Text fullCostText;
    public GameObject timerPanel;
    public Text timerText;

    /// <summary>
    /// Highest tier the next button can reach, set in Populate.
    /// </summary>
    private int m_numTiers;
    /// <summary>
    /// Tier whose bonuses are displayed, 1-based; it starts at the player's tier but only browses,
    /// it never changes the player's tier.
    /// </summary>
    private int m_currentTier;
    private float m_lastUpdateTime;
    /// <summary>
    /// True from the purchase request until the purchase callback runs.
    /// </summary>
    private bool m_purchaseInvoked;
    /// <summary>
    /// Origin passed to Populate and reported to analytics when Activate is clicked.
    /// </summary>
    protected string navActionOrigin { get; private set; }

    protected void Update()
    {
        var realtimeSinceStartup = Time.realtimeSinceStartup;
        // Uses unscaled real time so the countdown keeps refreshing even when the time scale is
        // zero; with a last update at 10.0 s, the next refresh happens on the first frame after
        // 11.0 s.
        if (realtimeSinceStartup > (m_lastUpdateTime + 1))
        {
            m_lastUpdateTime = realtimeSinceStartup;
            RefreshTimer();
        }
    }

    public void OnPreviousButtonClick()
    {
        // Stepping from tier 2 to 1 disables previous; next is re-enabled because moving down
        // always leaves a higher tier to visit.
        if (m_currentTier > 1)
        {
            m_currentTier--;

            if (previousButton)
            {
                previousButton.interactable = (m_currentTier > 1);
            }

            if (nextButton)
            {
                nextButton.interactable = true;
            }

            RefreshBonuses();
        }
    }

    public void OnNextButtonClick()
    {
        // Mirrors OnPreviousButtonClick: reaching m_numTiers disables next, and previous is
        // re-enabled.
        if (m_currentTier < m_numTiers)
        {
            m_currentTier++;

            if (previousButton)
            {
                previousButton.interactable = true;
            }

            if (nextButton)
            {
                nextButton.interactable = (m_currentTier < m_numTiers);
            }

            RefreshBonuses();
        }
    }

    public void OnActivateButtonClick()
    {
        if (!m_purchaseInvoked)
        {
            m_purchaseInvoked = true;

            // Controls stay disabled until OnBuyIAPComplete re-enables them.
            DisableAllSelectableComponents();

            var bundleEntry = VIPHelper.instance.GetBundleEntry();
            var firstPurchaseBundleEntry = VIPHelper.instance.GetFirstPurchaseBundleEntry();
            // The first-purchase bundle is bought only while one exists and VIP was never
            // activated; Populate's prices and RefreshTimer's status text test the same condition,
            // so all three must change together.
            var iapKey = ((firstPurchaseBundleEntry != null) && (!VIPHelper.instance.HasActivated())) ? firstPurchaseBundleEntry.name : bundleEntry.name;
            MonoBehaviourSingleton<IAPManager>.instance.Purchase(iapKey, "VIPDialog", OnBuyIAPComplete);

            AnalyticsHelper.TrackNavAction(navActionOrigin, GetType().ToString(), "Activate", "clicked");
        }
    }

    /// <summary>
    /// Clears the guard and refreshes the status first, since a successful purchase can make VIP
    /// active.
    /// </summary>
    private void OnBuyIAPComplete(IAPEntry entry)
    {
        m_purchaseInvoked = false;
        RefreshTimer();
        ReenableSelectableComponents();

        var lootList = LootUtil.ConvertRewardsToLoot(entry.rewards, false);
        // A reveal dialog is stacked only when the rewards convert to at least one loot item.
        if (lootList.Count > 0)
        {
            RevealFlowStartDialog dialog = DialogManager.instance.StackDialog<RevealFlowStartDialog>();
            if (dialog)
            {
                dialog.combineResources = true;
                dialog.background.alpha = 0.8f;
                dialog.backgroundCoins.gameObject.SetActive(false);
                RectTransform rectTransform = dialog.transform as RectTransform;
                // Moves the stacked dialog by -1000 on its local z axis.
                rectTransform.localPosition += new Vector3(0f, 0f, -1000f);
                dialog.Populate(lootList);
            }
        }
    }

    /// <summary>
    /// Must run before the tier buttons are used, because it sets m_numTiers and m_currentTier.
    /// </summary>
    public void Populate(string navActionOrigin = "city")
    {
        this.navActionOrigin = navActionOrigin;

        m_numTiers = VIPHelper.instance.GetNumberOfTiers();

        m_currentTier = VIPHelper.instance.GetCurrentTier();

        if (previousButton)
        {
            previousButton.interactable = m_currentTier > 1;
        }

        if (nextButton)
        {
            nextButton.interactable = m_currentTier < m_numTiers;
        }

        var tierConfig = VIPHelper.instance.GetCurrentTierConfig();
        if ((tierConfig != null) && currentTierNameText)
        {
            currentTierNameText.text = VIPHelper.instance.LocalizeTierName(tierConfig.name);
        }

        int tier = VIPHelper.instance.GetCurrentTier();
        if (currentTierNumberText)
        {
            currentTierNumberText.text = tier.ToString();
        }

        // A null next tier leaves the next-tier label and progress bar unchanged.
        var nextTierConfig = VIPHelper.instance.GetNextTierConfig();
        if (nextTierConfig != null)
        {
            // When the next tier equals the current one the player is at the top: the label reads
            // "Max" and the bar measures against the current tier's requirement.
            if (nextTierConfig != tierConfig)
            {
                if (nextTierNameText)
                {
                    var keyValues = new Dictionary<string, string>
                    {
                        {"tierName", VIPHelper.instance.LocalizeTierName(nextTierConfig.name)},
                        {"tierNumber", (tier + 1).ToString()}
                    };
                    nextTierNameText.text = LocalizationHelper.Instance.GetText("DialogLabel_VIPDialog_NextTier", keyValues);
                }

                if (progressBar)
                {
                    // With 350 points and a next tier needing 500, the bar shows 350 of 500.
                    progressBar.maxValue = nextTierConfig.requiredPoints;
                    progressBar.currentValue = VIPHelper.instance.GetPoints();
                }
            }
            else
            {
                if (nextTierNameText)
                {
                    nextTierNameText.text = LocalizationHelper.Instance.GetText("Max");
                }

                if (progressBar)
                {
                    progressBar.maxValue = tierConfig.requiredPoints;
                    progressBar.currentValue = VIPHelper.instance.GetPoints();
                }
            }
        }

        var bundleEntry = VIPHelper.instance.GetBundleEntry();
        var firstPurchaseBundleEntry = VIPHelper.instance.GetFirstPurchaseBundleEntry();
        // During a first-purchase offer the discounted price is shown in green and the full price
        // is revealed beside it.
        if ((firstPurchaseBundleEntry != null) && (!VIPHelper.instance.HasActivated()))
        {
            if (costText)
            {
                costText.text = VIPHelper.instance.GetActivationCost(firstPurchaseBundleEntry);
                costText.color = Color.green;
            }

            if (fullCostText)
            {
                fullCostText.text = VIPHelper.instance.GetActivationCost(bundleEntry);
                // Toggles the parent object so everything around the full price is shown or hidden
                // with it.
                fullCostText.gameObject.GetParent().SetActive(true);
            }
        }
        else
        {
            if (costText)
            {
                costText.text = VIPHelper.instance.GetActivationCost(bundleEntry);
                costText.color = Color.white;
            }

            if (fullCostText)
            {
                fullCostText.gameObject.GetParent().SetActive(false);
            }
        }

        RefreshBonuses();

        // When IAPManager is not ready yet, the coroutine performs the timer refresh once it is.
        if (MonoBehaviourSingleton<IAPManager>.instance.initialized)
        {
            RefreshTimer();
        }
        else
        {
            StartCoroutine(OnIAPManagerInitialized());
        }

        VIPHelper.instance.SetSeen();
    }

    private IEnumerator OnIAPManagerInitialized()
    {
        DisableAllSelectableComponents(false);

        while (!MonoBehaviourSingleton<IAPManager>.instance.initialized)
        {
            // Polls every 0.1 s until initialization finishes.
            yield return new WaitForSeconds(0.1f);
        }

        ReenableSelectableComponents();

        RefreshTimer();
    }

    private void RefreshBonuses()
    {
        // A tier with no config keeps the previous bonus texts.
        var config = VIPHelper.instance.GetTierConfig(m_currentTier);
        if (config != null)
        {
            if (bonusesTierNameText)
            {
                bonusesTierNameText.text = VIPHelper.instance.LocalizeTierName(config.name);
            }

            if (bonusesTierNumberText)
            {
                bonusesTierNumberText.text = m_currentTier.ToString();
            }

            if (bonusesTierCountText)
            {
                // Shows the points the browsed tier requires, not the player's points.
                bonusesTierCountText.text = config.requiredPoints.ToString();
            }

            if (bonusesText)
            {
                bonusesText.text = BonusHelper.instance.LocalizeBonuses(config.bonuses);
            }
        }
    }

    private void RefreshTimer()
    {
        var isActive = VIPHelper.instance.IsActive();

        if (statusText)
        {
            // Three messages: active; inactive with a first-purchase offer available; plain
            // inactive.
            statusText.text = isActive ? LocalizationHelper.Instance.GetText("DialogLabel_VIPDialog_ActiveMessage") : (((VIPHelper.instance.GetFirstPurchaseBundleEntry()) != null) && (!VIPHelper.instance.HasActivated())) ? LocalizationHelper.Instance.GetText("DialogLabel_VIPDialog_FirstPurchaseMessage") : LocalizationHelper.Instance.GetText("DialogLabel_VIPDialog_InactiveMessage");
        }

        if (activateButton)
        {
            // The activate button and the timer panel are always in opposite states.
            activateButton.gameObject.SetActive(!isActive);
        }

        if (timerPanel)
        {
            timerPanel.SetActive(isActive);
        }

        if (timerText)
        {
            timerText.gameObject.SetActive(isActive);
            if (isActive)
            {
                // The remaining time is re-formatted on each refresh.
                timerText.text = TimeUtil.FormatTimeRemainingAbbrevated(VIPHelper.instance.GetTimeRemaining());
            }
        }
    }
}

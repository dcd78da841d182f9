/*
 * Shows an in-app purchase bundle as a sale dialog and reports the outcome to an optional
 * IdleAction. Populate fills the dialog from an IAPConfig: the welcomeScreen value chooses between
 * an item preview built from the bundle's rewards and a marketing sprite. It then sets the title,
 * description, price, and either a last-chance label or a countdown. Update refreshes that
 * countdown about once a second for non-flash offers and closes the dialog when time runs out. A
 * purchase is handed to IAPManager, whose callback only sets a flag. Update then closes the dialog
 * and calls OnActionComplete. Back, close and purchase clicks each log a navigation event tagged
 * with the origin passed to Populate.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Jallatro.Data.Config;
using Jallatro.Data.Idle;
using Jallatro.Data.Entry;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class InterstitialSaleDialog : BaseDialog
{
    public Image marketingImage;
    public Text timerText;
    public Text itemDescription;
    public Text itemPrice;
    public Button purchaseButton;
    public RectTransform previewViewTransform;
    public UnitItemPreviewPanel unitPreviewPanel;
    public EquipmentItemPreviewPanel equipmentPreviewPanel;
    public Image unitBackground;
    public Image equipmentBackground;
    public RankStarsBehaviour rankPanel;
    public Text itemNameText;
    public Text itemCountText;
    public SchoolIconPanel schoolIconPanel;
    public GridLayoutGroup leftRewardsGrid;
    public GridLayoutGroup rightRewardsGrid;
    public GameObject rewardGridItem;
    /// <summary>
    /// Most reward tiles the left grid takes. Once this limit is reached, later tiles go to the
    /// right grid up to rightRewardsGridLimit, and any loot beyond both limits is not shown.
    /// </summary>
    public int leftRewardsGridLimit = 3;
    public int rightRewardsGridLimit = 2;

    private IAPConfig m_bundleConfig;
    private IdleAction m_idleAction;
    /// <summary>
    /// Bundle activation time from IAPHelper; RefreshTimer measures the seconds elapsed since this
    /// value to compute the time left.
    /// </summary>
    private int m_lastActivationTimestamp;
    /// <summary>
    /// Realtime of the last countdown refresh, used by Update to throttle RefreshTimer to about
    /// once per second.
    /// </summary>
    private float m_lastUpdateTime;
    private string m_origin = string.Empty;
    /// <summary>
    /// Set when the purchase button starts a purchase; Update acts only when this flag and
    /// m_purchaseFlowComplete are both true.
    /// </summary>
    private bool m_purchaseInvoked;
    /// <summary>
    /// Set by the IAPManager callback, so the closing work runs in Update instead of inside the
    /// callback.
    /// </summary>
    private bool m_purchaseFlowComplete;

    /// <summary>
    /// Must run before the click handlers, which read m_bundleConfig without a null check; Update
    /// skips its timer work until this field is set. The origin is kept only when non-null, so
    /// m_origin otherwise holds its earlier value.
    /// </summary>
    public void Populate(IAPConfig bundleConfig, IdleAction idleAction = null, string origin = "Welcome Screen")
    {
        m_bundleConfig = bundleConfig;
        m_idleAction = idleAction;

        // An empty welcomeScreen skips the impression call and every layout change; only the
        // title, description, price, timer label and analytics below still run.
        if(!string.IsNullOrEmpty(m_bundleConfig.welcomeScreen))
        {
            IAPHelper.instance.OnWelcomeScreenImpression(m_bundleConfig);

            if(leftRewardsGrid)
            {
                GameObjectUtil.DestroyChildren(leftRewardsGrid.gameObject);
            }

            if(rightRewardsGrid)
            {
                GameObjectUtil.DestroyChildren(rightRewardsGrid.gameObject);
            }

            // The literal ItemPreview selects the built item preview; any other non-empty value is
            // loaded as a sprite name for the marketing image.
            if(m_bundleConfig.welcomeScreen == "ItemPreview")
            {
                // Rewards are turned into loot, and ConsolidateItemLoots is applied before the
                // code looks for the first ExperientialItemModel to feature.
                List<LootModel> consolidatedLoot = LootUtil.ConvertRewardsToLoot(m_bundleConfig.rewards, true);
                if(consolidatedLoot != null)
                {
                    consolidatedLoot = LootUtil.ConsolidateItemLoots(consolidatedLoot);

                    ItemLootModel itemLoot = null;
                    foreach(LootModel lootModel in consolidatedLoot)
                    {
                        ItemLootModel itemLootModel = lootModel as ItemLootModel;
                        if(itemLootModel != null)
                        {
                            if(itemLootModel.item is ExperientialItemModel)
                            {
                                // Pluck out this model and show it off, as a UnitItemModel or EquipmentItemModel
                                itemLoot = itemLootModel;
                                // The featured item is removed so it isn't also shown as a reward
                                // tile. The break is required because a foreach over a List throws
                                // on its next step once the list has been modified.
                                consolidatedLoot.Remove(itemLoot);
                                break;
                            }
                        }
                    }

                    // If no experiential item is found, the preview panels and labels keep their
                    // current state, and all the loot is sent to the reward grids.
                    if(itemLoot != null)
                    {
                        if(unitPreviewPanel)
                        {
                            if(itemLoot.item is UnitItemModel)
                            {
                                UnitItemModel unitItem = itemLoot.item as UnitItemModel;
                                unitPreviewPanel.Populate(unitItem);
                                unitPreviewPanel.gameObject.SetActive(true);
                            }
                            else
                            {
                                unitPreviewPanel.gameObject.SetActive(false);
                            }
                        }

                        if(equipmentPreviewPanel)
                        {
                            if(itemLoot.item is EquipmentItemModel)
                            {
                                EquipmentItemModel equipmentItem = itemLoot.item as EquipmentItemModel;
                                equipmentPreviewPanel.Populate(equipmentItem);
                                equipmentPreviewPanel.gameObject.SetActive(true);
                            }
                            else
                            {
                                equipmentPreviewPanel.gameObject.SetActive(false);
                            }
                        }

                        if(itemNameText)
                        {
                            itemNameText.text = LocalizationHelper.Instance.GetItemName(itemLoot.item.name);
                        }

                        if(itemCountText)
                        {
                            // The count label appears only for more than one item: a count of 3
                            // reads x3, while a count of 1 hides the label.
                            if(itemLoot.count > 1)
                            {
                                itemCountText.text = "x" + itemLoot.count;
                                itemCountText.gameObject.SetActive(true);
                            }
                            else
                            {
                                itemCountText.gameObject.SetActive(false);
                            }
                        }

                        if(rankPanel)
                        {
                            rankPanel.Initialize(itemLoot.item as ExperientialItemModel, true);
                        }

                        if(schoolIconPanel)
                        {
                            string[] itemSchools = ItemUtil.GetItemSchools(itemLoot.item.name);
                            // School icons are shown only when the item has at least one school; a
                            // null or empty array hides the panel.
                            if(itemSchools != null && itemSchools.Length > 0)
                            {
                                schoolIconPanel.Populate(itemSchools);
                                schoolIconPanel.gameObject.SetActive(true);
                            }
                            else
                            {
                                schoolIconPanel.gameObject.SetActive(false);
                            }
                        }
                    }

                    if(rewardGridItem && consolidatedLoot.Count > 0)
                    {
                        int index = 0;
                        bool showRightGrid = false;
                        foreach(LootModel lootModel in consolidatedLoot)
                        {
                            // With limits 3 and 2 and six loot entries, entries one to three fill
                            // the left grid. At the fourth entry the index resets to 0 and
                            // switches to the right grid, so the fourth and fifth entries go
                            // right. At the sixth entry the index is 2, which is not below 2, so
                            // the loop breaks.
                            if(!showRightGrid && index >= leftRewardsGridLimit)
                            {
                                index = 0;
                                showRightGrid = true;
                            }

                            if(!showRightGrid || index < rightRewardsGridLimit)
                            {
                                GridLayoutGroup rewardsGrid = showRightGrid ? rightRewardsGrid : leftRewardsGrid;
                                if(rewardsGrid)
                                {
                                    GameObject lootItem = UIUtil.AddChild(rewardsGrid.gameObject, rewardGridItem);
                                    LootRevealGridItem temp = GameObjectUtil.GetComponent<LootRevealGridItem>(lootItem);
                                    if(temp != null)
                                    {
                                        temp.Populate(lootModel);
                                        temp.HideElements();
                                        temp.RevealComplete();
                                    }
                                }
                            }
                            else
                            {
                                break;
                            }

                            index++;
                        }
                    }
                }

                if(previewViewTransform)
                {
                    previewViewTransform.gameObject.SetActive(true);
                }

                if(marketingImage)
                {
                    marketingImage.gameObject.SetActive(false);
                }
            }
            else
            {
                if(marketingImage)
                {
                    // Set sprite, show image
                    marketingImage.sprite = SpriteHelper.instance.LoadSprite(m_bundleConfig.welcomeScreen);
                    marketingImage.gameObject.SetActive(true);
                }

                if(previewViewTransform)
                {
                    previewViewTransform.gameObject.SetActive(false);
                }
            }
        }

        string itemName = LocalizationHelper.Instance.GetItemName(m_bundleConfig.name);
        string description = LocalizationHelper.Instance.GetPrefixedText(m_bundleConfig.name, "ItemDescriptionMarket_");

        SetTitleText(itemName);
        itemDescription.text = description;

        m_lastActivationTimestamp = IAPHelper.instance.GetBundleActivationTime(m_bundleConfig);

        IAPEntry iapEntry = MonoBehaviourSingleton<IAPManager>.instance.GetIAPEntryByName(m_bundleConfig.name);
        if(iapEntry != null)
        {
            // The price is formatted only when the entry no longer needs product data. Otherwise,
            // or when no entry exists, itemPrice keeps its current text.
            string currencyString = (!iapEntry.needsProductData) ? CurrencyUtil.FormatPrice(iapEntry.currencyCode, iapEntry.price) : null;
            if(!string.IsNullOrEmpty(currencyString))
            {
                itemPrice.text = currencyString;
            }
        }

        // Flash offers get a fixed last-chance label. Update never runs the timer for them, so
        // they are not closed on expiry there.
        if(m_bundleConfig.flashOffer)
        {
            timerText.text = LocalizationHelper.Instance.GetText("Last_Chance");

            IAPHelper.instance.OnFlashBundleImpression(m_bundleConfig);
        }

        if(origin != null)
        {
            m_origin = origin;
        }

        AnalyticsHelper.TrackNavAction(m_origin, this.GetType().ToString(), GetSubElementString(), "impression", GetContentString());
    }

    protected void Update()
    {
        if(m_bundleConfig != null && !m_bundleConfig.flashOffer)
        {
            float currentTime = Time.realtimeSinceStartup;
            // Throttles refreshes to one per second of real time, which keeps advancing even when
            // Time.timeScale is zero.
            if(currentTime > m_lastUpdateTime + 1)
            {
                m_lastUpdateTime = currentTime;

                RefreshTimer();
            }
        }

        // Waiting on purchase promise to fully complete: Close dialog and alert action of completion
        if(m_purchaseInvoked && m_purchaseFlowComplete)
        {
            // When the current dialog is a RevealFlowStartDialog, this dialog is left open, but
            // the idle action is still notified.
            if(!(DialogManager.instance.currentDialog is RevealFlowStartDialog))
            {
                Close();
            }

            OnActionComplete();
        }
    }

    public void OnPurchaseButtonClick()
    {
        AnalyticsHelper.TrackNavAction(m_origin, this.GetType().ToString(), GetSubElementString(), "clicked", GetContentString());

        // The flag is set before the entry check; on the failure path below, the dialog closes
        // directly instead of through Update.
        m_purchaseInvoked = true;
        SetSpinnerActive(true);

        IAPEntry entry = MonoBehaviourSingleton<IAPManager>.instance.GetIAPEntryByName(m_bundleConfig.name);
        // An entry that still needs product data is handled like a missing one: the dialog closes
        // and the idle action is told the step is complete.
        if(entry != null && !entry.needsProductData)
        {
            MonoBehaviourSingleton<IAPManager>.instance.Purchase(m_bundleConfig.name, "Interstitial", OnBuyIAPComplete);
        }
        else
        {
            Debug.Log("InterstitialSaleDialog: No IAPEntry found for iap bundle: " + m_bundleConfig.name);
            Close();
            OnActionComplete();
        }
    }

    private void OnBuyIAPComplete(IAPEntry entry)
    {
        // The IAPEntry argument isn't read; Update sees the flag on its next frame.
        m_purchaseFlowComplete = true;
    }

    public override void OnBackButtonClick()
    {
        AnalyticsHelper.TrackNavAction(m_origin, this.GetType().ToString(), GetSubElementString(), "dismissed", GetContentString());

        base.OnBackButtonClick();

        // Called after the base handler, so the idle action learns of completion whether the sale
        // was bought or dismissed.
        OnActionComplete();
    }

    public override void OnCloseButtonClick()
    {
        AnalyticsHelper.TrackNavAction(m_origin, this.GetType().ToString(), GetSubElementString(), "dismissed", GetContentString());

        base.OnCloseButtonClick();

        OnActionComplete();
    }

    public override string GetDefaultTitleText()
    {
        return string.Empty;
    }

    private void RefreshTimer()
    {
        int elapsedTime = TimeHelper.instance.GetTimeElapsedSinceEvent(m_lastActivationTimestamp);
        // Time left equals the expiration length minus the seconds since activation. For example,
        // 3600 - 3500 = 100 shows a countdown, while 3600 - 3600 = 0 closes the dialog.
        int timeRemaining = m_bundleConfig.ExpirationTimeInSeconds - elapsedTime;

        if(timeRemaining > 0)
        {
            if(timerText != null)
            {
                string timeString = TimeUtil.FormatTimeRemaining(timeRemaining, 2, false);
                // timeLeft is the placeholder key filled into the PurchaseTimeLeft text.
                timerText.text = LocalizationHelper.Instance.GetText("PurchaseTimeLeft", new Dictionary<string, string>{{"timeLeft", timeString}});
                timerText.gameObject.SetActive(true);
            }
        }
        else
        {
            Close();

            OnActionComplete();
        }
    }

    private string GetSubElementString()
    {
        // This analytics sub-element separates flash sales from ordinary bundle activations.
        string subElement = (m_bundleConfig.flashOffer) ? "flash_sale" : "bundle_activation";
        return subElement;
    }

    private string GetContentString()
    {
        // Joins the bundle name and welcome screen with a semicolon; a bundle named A with screen
        // ItemPreview gives A;ItemPreview.
        string contentString = m_bundleConfig.name + ";" + m_bundleConfig.welcomeScreen;
        return contentString;
    }

    private void OnActionComplete()
    {
        // With no idle action passed to Populate, this does nothing.
        if(m_idleAction != null)
        {
            m_idleAction.OnActionComplete();
        }
    }
}

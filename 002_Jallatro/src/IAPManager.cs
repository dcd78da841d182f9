/*
 * Loads bundle configs, fetches matching store product data and drives each purchase through store
 * payment, server-side reward provisioning and store consumption, one purchase at a time.
 * Initialize resets state, then builds one IAPEntry per config and asks the store for prices,
 * retrying failures. Once product data arrives, purchases the server has not yet provisioned are
 * queued, and ProcessPendingProvisions later drains them through the same provisioning path. Every
 * purchase path ends in PurchaseComplete, which fires the caller's callback, moves on to the next
 * pending provision and recomputes which timed sale bundles are active, queuing their interstitial
 * dialogs as idle actions.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Jallatro.Data.Config;
using Jallatro.Data.Entry;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class IAPManager : MonoBehaviourSingleton<IAPManager>
{
    //constants
    private const int MAX_REQUEST_ATTEMPTS = 3;

    //public properties
    public bool initialized { get; private set; }
    /// <summary>
    /// Rebuilt from scratch by each UpdateBundleStatus call.
    /// </summary>
    public List<IAPConfig> activeBundles { get { return m_activeBundles; } }

    //private properties
    private int m_requestAttempts;
    private string m_bundleId;
    private List<IAPEntry> m_allEntries;
    /// <summary>
    /// The single purchase or provision in flight. Purchase and ProcessPendingProvisions refuse to
    /// start while it is set, and only PurchaseComplete clears it.
    /// </summary>
    private PendingPurchaseEntry m_pendingPurchase;
    /// <summary>
    /// Stays null until product data arrives, then holds purchases the server still has to
    /// provision.
    /// </summary>
    private Queue<PendingPurchaseEntry> m_pendingProvisionQueue;
    /// <summary>
    /// Blocking alert shown while queued provisions run. It is replaced by a "processed" alert once
    /// the queue empties.
    /// </summary>
    private AlertDialog m_pendingProvisionAlert;
    private List<IAPConfig> m_iapConfigs;
    private List<IAPConfig> m_activeBundles = new List<IAPConfig>();

    //Awake is called when the script instance is being loaded.
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    //public function that will initialize the iap manager
    public void Initialize()
    {
        _debug("initializing IAPManager...");
        // Reset runs first so a second Initialize starts from no entries, no pending purchase and
        // a reloaded config.
        Reset();
        RequestProductData();
    }

    //function that will reset all the internal properties
    public void Reset()
    {
        _debug("resetting IAPManager...");
        initialized = false;
        m_requestAttempts = 0;
        // Read once per reset and sent to the server with every provisioning request.
        m_bundleId = SystemInfoHelper.instance.bundleIdentifier;
        m_allEntries = null;
        m_pendingPurchase = null;
        m_pendingProvisionQueue = null;
        m_pendingProvisionAlert = null;
        m_iapConfigs = null;
    }

    //function that will request any available iap product data
    private void RequestProductData()
    {
        _debug("requesting product data attempt " + m_requestAttempts + "...");

        // Entries are rebuilt on every attempt, so retries do not duplicate them.
        m_allEntries = new List<IAPEntry>();
        List<IAPConfig> configs = iapConfigs;
        if (configs == default(List<IAPConfig>))
        {
            _warn("RequestProductData - unable to load IAP bundle configs.");
            return;
        }

        List<string> productIds = new List<string>();
        foreach (IAPConfig config in configs)
        {
            IAPEntry newEntry = new IAPEntry(config, m_bundleId);
            m_allEntries.Add(newEntry);
            productIds.Add(newEntry.productId);
        }

        // The request answers asynchronously through the success or failure callback. The
        // coroutine below runs alongside it.
        IAPHelper.instance.RequestProductData(productIds.ToArray(), RequestProductDataSuccess, RequestProductDataFailure);

        StartCoroutine(WaitForApplicationInstallData());
    }

    //coroutine that waits for the iap manager to determine any bundle eligibility
    private System.Collections.IEnumerator WaitForApplicationInstallData()
    {
        // Polls every 0.2 seconds until both user and achievement data are ready, then until the
        // install timer is non-zero. Only then does it update bundles, the one call here that
        // allows interstitials.
        while (!MonoBehaviourSingleton<UserManager>.instance.initialized || !MonoBehaviourSingleton<AchievementManager>.instance.initialized)
        {
            yield return new WaitForSeconds(0.2f);
        }

        int installTimestemp = 0;
        while (installTimestemp == 0)
        {
            installTimestemp = UserHelper.instance.GetMetadataTimer("ApplicationInstall");
            yield return new WaitForSeconds(0.2f);
        }

        UpdateBundleStatus(true);
    }

    //function that will call back a list of all product data received from the store
    private void RequestProductDataSuccess(List<IAPProduct> products)
    {
        _debug("product data request success: " + JsonConvert.SerializeObject(products));

        if (products != default(List<IAPProduct>))
        {
            foreach (IAPEntry entry in m_allEntries)
            {
                IAPProduct product = FindIAPProductByProductId(entry.productId, products);
                if (product != default(IAPProduct))
                {
                    entry.UpdateProduct(product);
                }
                else
                {
                    _warn("RequestProductDataSuccess - no product data found for " + entry.productId + ".");
                }
            }
        }
        else
        {
            _warn("RequestProductDataSuccess - product data is empty.");
        }

        // Initialization counts as done even when no products came back or some entries found no
        // match. Those entries keep whatever they held before UpdateProduct.
        initialized = true;
        _debug("IAPManager initialized.");

        // Unprovisioned purchases are only collected here. They are not processed until
        // ProcessPendingProvisions is called.
        m_pendingProvisionQueue = IAPHelper.instance.GetUnprovisionedPurchases(m_allEntries);
    }

    //function that will call back the received product data error message
    private void RequestProductDataFailure(string error)
    {
        _warn("RequestProductDataFailure - product data request failed: " + error);
        
        m_requestAttempts++;
        if (m_requestAttempts < MAX_REQUEST_ATTEMPTS)
        {
            // Invoke finds the method by its string name, so renaming RequestProductData silently
            // stops retries. With MAX_REQUEST_ATTEMPTS of 3, the counter goes 1, 2, 3 across
            // failures, giving at most three requests, each retry one second after the failure.
            Invoke("RequestProductData", 1f);
        }
    }

    //public function that will initiate a product purchase
	public void Purchase(string entryName, string context, PurchaseResultDelegate callback)
    {
        _debug("purchasing product: " + entryName);
        IAPEntry entry = GetIAPEntryByName(entryName);
        if (entry == null)
        {
            _warn("Purchase - Could not find IAP entry with name " + entryName);
            return;
        }

        if (m_pendingPurchase != null)
        {
            _warn("Purchase - another iap transaction is pending.");
            return;
        }

        m_pendingPurchase = new PendingPurchaseEntry() { entry = entry, purchaseCallback = callback, context = context };

        AnalyticsHelper.TrackStartPurchase(m_pendingPurchase.entry.productId, m_pendingPurchase.entry.analyticsType, m_pendingPurchase.context, entry.discount, 1);

		IAPHelper.instance.PurchaseProduct(m_pendingPurchase.entry.productId, m_pendingPurchase.entry.type, PurchaseSuccess, PurchaseFailure);
    }

	//function that will call back the purchase success message
    private void PurchaseSuccess(string vc, string pd)
    {
        _debug("purchase success! Initiating provisioning...");
        
        m_pendingPurchase.vc = vc;
        m_pendingPurchase.pd = pd;
        // Prerequisites are updated as soon as the store reports payment, before the server
        // confirms the rewards.
        PrerequisiteHelper.instance.UpdatePrerequisites(m_pendingPurchase.entry.prereqs, false);
        ProvisionRewards();
    }

    //function that will call back the purchase failure message
	private void PurchaseFailure(string error)
    {
        AnalyticsHelper.TrackFailedPurchase(error);
        PurchaseComplete();
    }

    //this function will start the pending provision queue either with a pending queue or one provided by an override (unprovisioned purchases at startup)
    public void ProcessPendingProvisions(Queue<PendingPurchaseEntry> queueOverride = null)
    {
        // An override replaces whatever queue was pending rather than merging with it.
        if (queueOverride != null)
        {
            m_pendingProvisionQueue = queueOverride;
        }

        // An empty queue ends the run. The "processed" message appears only if the processing
        // alert had been opened, so a run that never started shows nothing.
        if (m_pendingProvisionQueue == null || m_pendingProvisionQueue.Count == 0)
        {
            if (m_pendingProvisionAlert != null)
            {
                m_pendingProvisionAlert.Close();
                m_pendingProvisionAlert = null;

                string alertTitle = LocalizationHelper.Instance.GetPrefixedText("PurchasesProcessed", "AlertTitle_");
                string alertMessage = LocalizationHelper.Instance.GetPrefixedText("PurchasesProcessed", "AlertMessage_");

                DialogHelper.DisplayAlert(alertTitle, alertMessage);
            }

            return;
        }

        // Returns here while a purchase is in flight. PurchaseComplete calls back in afterwards,
        // so the queue resumes then.
        if (m_pendingPurchase != null)
        {
            _warn("ProcessPendingProvisions - another iap transaction is pending.");
            return;
        }

        if (m_pendingProvisionAlert == null)
        {
            string alertTitle = LocalizationHelper.Instance.GetPrefixedText("ProcessingPurchases", "AlertTitle_");
            string alertMessage = LocalizationHelper.Instance.GetPrefixedText("ProcessingPurchases", "AlertMessage_");
            m_pendingProvisionAlert = DialogHelper.DisplayAlert(alertTitle, alertMessage);
            // Disables the alert's selectable components so the player cannot act while queued
            // purchases are provisioned.
            m_pendingProvisionAlert.DisableAllSelectableComponents(true, true);
        }

        // One entry per call. Each entry's completion runs PurchaseComplete, which calls back in
        // here, so the queue drains one purchase at a time.
        m_pendingPurchase = m_pendingProvisionQueue.Dequeue();
        if (m_pendingPurchase != null)
        {
            ProvisionRewards();
        }
    }

    //this function will provision an unhandled purchase
    private void ProvisionRewards()
    {
        _debug("provisioning rewards for bundle id: " + m_bundleId + ", product id: " + m_pendingPurchase.entry.productId + ".");

        // vc and pd are the two strings the store returned on purchase, passed through unchanged
        // for the server to check.
        Dictionary<string,object> data = new Dictionary<string, object>() 
        { 
            { "bundleId", m_bundleId }, 
            { "productId", m_pendingPurchase.entry.productId }, 
            { "vc", m_pendingPurchase.vc }, 
            { "pd", m_pendingPurchase.pd } 
        };

        // ignoreErrors is set so the result always reaches OnProvisionRewardsResult, which handles
        // failures itself.
        Transaction transaction = new Transaction("ProvisionRewards", data, OnProvisionRewardsResult) { ignoreErrors = true, gateLatestContent = true, forceRestartOnUpdate = true };
        TransactionManager.instance.AddTransaction(transaction);
    }

    //function that will call back the provisioning result from the server
    private void OnProvisionRewardsResult(Jallatro.Data.Transactions.TransactionResult result)
    {
        if (!result.success)
        {
            _warn("OnProvisionRewardsResult - error provisioning resources, " + result.errorMessage);
            ProvisionFailure(result.errorMessage);
            return;
        }
        
        Dictionary<string,object> data = result.data as Dictionary<string, object>;

        if (data == default(Dictionary<string, object>))
        {
            string reason = "OnProvisionRewardsResult - transaction data is empty or malformed, " + JsonConvert.SerializeObject(result.data);
            _warn(reason);
            ProvisionFailure(reason);
            return;
        }

        //handle when the provisioning transaction says the purchase has already been provisioned
        if (data.ContainsKey("alreadyProvisioned"))
        {
            _debug("rewards are already provisioned.");
        }
        else
        {
            //check for reward updates and handle them by applying any rewards to the game and creating the loot reveal flow if applicable
            if (data.ContainsKey("rewards"))
            {
                Dictionary<string, object> rewards = data["rewards"] as Dictionary<string, object>;
                if (rewards == default(Dictionary<string, object>))
                {
                    string reason = "OnProvisionRewardsResult - provisioned rewards data is empty or malformed, " + JsonConvert.SerializeObject(result.data);
                    _warn(reason);
                    ProvisionFailure(reason);
                    return;
                }

                _debug("applying rewards provisioned...");
                Jallatro.Helpers.AnalyticsHelper.TrackEconomyEventStart("Purchase IAP Bundle", m_pendingPurchase.context, "+1 " + m_pendingPurchase.entry.name, null, string.Empty);
                // Rewards and loot items are independent keys. A reply can carry either, both or
                // neither and still reach ProvisionSuccess.
                Jallatro.Helpers.RewardHelper.instance.ApplyRewards(rewards, true, false);
            }
            if (data.ContainsKey("items"))
            {
                List<Jallatro.Data.Models.LootModel> lootModels = Jallatro.Helpers.LootHelper.instance.ProcessParseLootItems(data["items"] as List<object>);
                // The reveal dialog is only stacked when at least one loot model came out of the
                // item list.
                if (lootModels.Count > 0)
                {
                    RevealFlowStartDialog revealFlow = DialogManager.instance.StackDialog<RevealFlowStartDialog>(true);
                    revealFlow.RegisterTracking("Purchase IAP Bundle", m_pendingPurchase.entry.name, string.Empty);
                    revealFlow.Populate(lootModels);
                }
            }
        }

        //report a successful purchase
        ProvisionSuccess();
    }

    //provisioning success, report back a successful purchase to google/apple, then consume the consumable item
    private void ProvisionSuccess()
    {
        AnalyticsHelper.TrackSuccessfulPurchase(m_pendingPurchase.pd, m_pendingPurchase.entry.analyticsType, m_pendingPurchase.entry.GetHardCurrencyChange(), 0, null, m_pendingPurchase.context, m_pendingPurchase.entry.discount, m_pendingPurchase.vc);
        // Consumption answers asynchronously. The payer flag and purchase time below are set
        // before it reports back.
        IAPHelper.instance.ConsumeProduct(m_pendingPurchase.entry.productId, m_pendingPurchase.pd, ConsumeSuccess, ConsumeFailure);

        if (!UserHelper.instance.GetMetadataFlag("isPayer"))
        {
            UserHelper.instance.SetMetadataFlag("isPayer", true, true);
        }

        Jallatro.Helpers.UserHelper.instance.SetMetadataTimer("MostRecentPurchaseTime", Jallatro.Helpers.TimeHelper.instance.serverTime, true);
    }

    //provisioning failure, report a failed purchase
    private void ProvisionFailure(string reason)
    {
        AnalyticsHelper.TrackReceiptFailedPurchase(m_pendingPurchase.pd, reason, m_pendingPurchase.vc);

        string alertTitle = LocalizationHelper.Instance.GetPrefixedText("PurchaseProvisioningFailed", "AlertTitle_");
        string alertMessage = LocalizationHelper.Instance.GetPrefixedText("PurchaseProvisioningFailed", "AlertMessage_", new Dictionary<string, string>() { { "error", reason } });
        // Confirming the dialog restarts the session. The purchase is not consumed on this path.
        DialogHelper.DisplayConfirm(alertTitle, alertMessage,
            () => Jallatro.SessionManager.instance.RestartSession(),
            null, null, null, "Accept", "Cancel");

        Debug.LogError("ProvisionFailure: " + reason);
        PurchaseComplete();
    }

    //consume success, purchase completing successfully
    private void ConsumeSuccess()
    {
        PurchaseComplete();
    }

    //consume failure, purchase complete unsuccessfully, state an error message
    private void ConsumeFailure(string reason)
    {
        string alertTitle = LocalizationHelper.Instance.GetPrefixedText("PurchaseConsumptionFailed", "AlertTitle_");
        string alertMessage = LocalizationHelper.Instance.GetPrefixedText("PurchaseConsumptionFailed", "AlertMessage_",new Dictionary<string,string>() { { "error", reason } });
        DialogHelper.DisplayAlert(alertTitle, alertMessage);
        PurchaseComplete();
    }

    //function that will trigger a pending purchase callback if any is linked and clear internal purchase reference
    private void PurchaseComplete()
    {
        // The callback gets the entry only, so it cannot tell success from failure by its
        // argument.
        if (m_pendingPurchase != null && m_pendingPurchase.purchaseCallback != null)
        {
            m_pendingPurchase.purchaseCallback(m_pendingPurchase.entry);
        }

        // Must be cleared before ProcessPendingProvisions, which returns early while a purchase is
        // pending.
        m_pendingPurchase = null;
        ProcessPendingProvisions();
        UpdateBundleStatus();
    }

    //public function that will return an iap entry by name
    public IAPEntry GetIAPEntryByName(string name)
    {
        // Linear scan returning the first entry with that name, or null before any product data
        // request has built the entries.
        IAPEntry value = null;

        if (m_allEntries != null)
        {
            foreach (IAPEntry entry in m_allEntries)
            {
                if (entry.name == name)
                {
                    value = entry;
                    break;
                }
            }
        }

        return value;
    }

    //public function that will return an iap entry by product id
    public IAPEntry GetIAPEntryByProductId(string productId)
    {
        IAPEntry value = null;

        if (m_allEntries != null)
        {
            foreach (IAPEntry entry in m_allEntries)
            {
                if (entry.productId == productId)
                {
                    value = entry;
                    break;
                }
            }
        }

        return value;
    }

    //public function that will return a collection of iap entries by names
    public List<IAPEntry> GetIAPEntriesByNames(List<string> names)
    {
        // Results follow the order of the entries, not the order of names, and unknown names are
        // ignored.
        List<IAPEntry> value = new List<IAPEntry>();

        if (m_allEntries != null)
        {
            foreach (IAPEntry entry in m_allEntries)
            {
                if (names.Contains(entry.name))
                {
                    value.Add(entry);
                }
            }
        }

        return value;
    }

    //public function that will return true if there is a pending purchase
    public bool HasPendingPurchase()
	{
        return m_pendingPurchase != null;
	}

    /// <summary>
    /// True only for a config flagged as suggested whose prerequisites currently pass. An unknown
    /// name gives false.
    /// </summary>
    public bool IsSuggestedIAPBundle(string name)
    {
        bool value = false;

        IAPConfig iapConfig = GetIAPConfigByName(name);
        if( iapConfig != null && iapConfig.isSuggested )
        {
            if( PrerequisiteHelper.instance.CheckPrerequisites(iapConfig.prereqs) )
            {
                value = true;
            }
        }

        return value;
    }

	//public static function that will return an iap entry by name within a list of entries
    public static IAPEntry FindIAPEntryByName(string name, List<IAPEntry> entries)
    {
        // Same first-match search as GetIAPEntryByName but over a given list, which must not be
        // null.
        IAPEntry value = null;

        foreach (IAPEntry entry in entries)
        {
            if (entry.name == name)
            {
                value = entry;
                break;
            }
        }

        return value;
    }

	//public static function that will return an iap entry by product id within a list of entries
    public static IAPEntry FindIAPEntryByProductId(string id, List<IAPEntry> entries)
    {
        IAPEntry value = null;

        foreach (IAPEntry entry in entries)
        {
            if (entry.productId == id)
            {
                value = entry;
                break;
            }
        }

        return value;
    }

	//private static function that will return an iap product by product id within a list of products
    private static IAPProduct FindIAPProductByProductId(string id, List<IAPProduct> products)
    {
        IAPProduct value = null;

        foreach (IAPProduct product in products)
        {
            if (product.productId == id)
            {
                value = product;
                break;
            }
        }

        return value;
    }

    /// <summary>
    /// Loaded lazily and cached until Reset. A null result is not cached, so the next access tries
    /// the load again.
    /// </summary>
    private List<IAPConfig> iapConfigs
    {
        get
        {
            if (m_iapConfigs == default(List<IAPConfig>))
            {
                m_iapConfigs = GameConfigManager.instance.GetGameConfig<List<IAPConfig>>("config", "iap_bundles");
            }

            return m_iapConfigs;
        }
    }

    public IAPConfig GetIAPConfigByName(string name)
    {
        IAPConfig value = null;
        List<IAPConfig> configs = iapConfigs;

        if (configs != null)
        {
            foreach (IAPConfig config in configs)
            {
                if (config.name == name)
                {
                    value = config;
                    break;
                }
            }
        }

        return value;
    }

    /// <summary>
    /// Rebuilds the active bundle list in config order. A bundle the store helper already counts as
    /// active is kept. Otherwise it is activated if eligible, and eligibility is judged against the
    /// bundles already added earlier in this same pass.
    /// </summary>
    public void UpdateBundleStatus(bool canShowInterstitial = false)
    {
        // clear previous
        m_activeBundles.Clear();
        List<IAPConfig> configs = iapConfigs;

        foreach ( IAPConfig config in configs )
        {
            // update active status
            bool isActive = IAPHelper.instance.IsBundleActive(config);
            if( isActive )
            {
                if( m_activeBundles.Contains(config) == false )
                {
                    m_activeBundles.Add(config);
                }
            }
            else
            {
                bool isEligible = IAPHelper.instance.IsBundleEligibleForActivation(config, m_activeBundles);
                if( isEligible )
                {
                    IAPHelper.instance.ActivateBundle(config);

                    if( m_activeBundles.Contains(config) == false )
                    {
                        m_activeBundles.Add(config);
                    }
                }
                else
                {
                    // potentially bundle that was active but shouldn't be now with daily limits, etc.
                    if( m_activeBundles.Contains(config) )
                    {
                        m_activeBundles.Remove(config);
                    }
                }
            }
        }

        // since the entire cash section of the featured right hand panel is composed of all bundles, try to refresh it
        if (HUDManager.instance.isActiveAndEnabled && HUDManager.instance.featureButtonsPanel)
        {
            HUDManager.instance.featureButtonsPanel.RefreshCashBundleButtons();
        }

        //check for active bundles first since the config could be loaded before the user is
        List<Jallatro.Data.Idle.DisplayInterstitialSaleDialogIdleAction> queuedInterstitials = MonoBehaviourSingleton<IdleActionManager>.instance.GetQueuedActionsByType<Jallatro.Data.Idle.DisplayInterstitialSaleDialogIdleAction>();
        foreach( IAPConfig bundleConfig in MonoBehaviourSingleton<IAPManager>.instance.activeBundles )
        {
            // Only the install-data coroutine passes true, so purchases and provisions never queue
            // sale dialogs.
            if (canShowInterstitial)
            {
                if (!string.IsNullOrEmpty(bundleConfig.welcomeScreen))
                {
                    bool isQueued = false;
                    // Skips a bundle whose dialog is already waiting in the idle queue, so
                    // repeated updates do not stack copies.
                    if (queuedInterstitials != null)
                    {
                        foreach (Jallatro.Data.Idle.DisplayInterstitialSaleDialogIdleAction qi in queuedInterstitials)
                        {
                            if (qi.bundleConfig == bundleConfig)
                            {
                                isQueued = true;
                            }
                        }
                    }

                    if (!isQueued)
                    {
                        bool shouldQueue = true;

                        //Check cooldown
                        if (bundleConfig.welcomeScreenCooldown > 0)
                        {
                            int currentTime = TimeUtil.GetDeviceTime();
                            // With no stored impression the default is 0, so the difference is the
                            // full device time.
                            int lastImpression = LocalStorage.Get(bundleConfig.name + "LastImpression", 0);
                            int difference = currentTime - lastImpression;
                            // Example with a cooldown of 3600: a last impression at 1000 and a
                            // device time of 4000 differ by 3000, so the dialog is held back. At
                            // 5000 the difference is 4000, so it is queued.
                            if (difference <= bundleConfig.welcomeScreenCooldown)
                            {
                                shouldQueue = false;
                            }
                        }

                        if (shouldQueue)
                        {
                            // A positive per-bundle priority wins. Otherwise the priority
                            // configured for this action type is used, or 0 if none is configured.
                            int priority = bundleConfig.idleActionPriority > 0 ? bundleConfig.idleActionPriority : MonoBehaviourSingleton<IdleActionManager>.instance.GetActionPriority<Jallatro.Data.Idle.DisplayInterstitialSaleDialogIdleAction>();
                            Jallatro.Data.Idle.IdleAction displayInterstitial = new Jallatro.Data.Idle.DisplayInterstitialSaleDialogIdleAction() { priority = priority, bundleConfig = bundleConfig };
                            MonoBehaviourSingleton<IdleActionManager>.instance.QueueAction(displayInterstitial);
                        }
                    }
                }
            }
        }
    }

	//debugging
	private void _debug(string message)
	{
	}

	//warn
	private void _warn(string message)
	{
		// Prefixed so warnings from this manager can be told apart in the log.
		Debug.LogWarning("IAPManager WARN: " + message);
	}

    //values
    public delegate void PurchaseResultDelegate(IAPEntry entry);
    public delegate void RequestResultDelegate(List<IAPEntry> entries);
}

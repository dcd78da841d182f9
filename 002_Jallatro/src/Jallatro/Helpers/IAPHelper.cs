/*
 * Wraps the Google in-app billing plugin behind one object that turns its static events into
 * per-call callbacks. It also holds the rules for when sale bundles are activated, active, expired
 * or seen. Request, purchase and consume calls each store a success and failure callback pair and
 * then start the plugin call. The matching event handler wired in the constructor answers by
 * invoking the stored callback and clearing the pair. A stored success callback marks that kind of
 * call as pending, so a second call of the same kind fails at once until the event arrives. Bundle
 * state lives in user metadata as per-bundle activation timers and seen flags, plus a device-local
 * impression timestamp.
 */
using System;
using System.Collections.Generic;
using Jallatro.Constants;
using Jallatro.Data.Config;
using Jallatro.Data.Entry;
using Jallatro.Data.Models;
using Jallatro.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace Jallatro.Helpers
{

    public class IAPHelper
    {

        #region --- CONSTS ---

        /// <summary>
        /// Developer payload sent with every purchase that PurchaseProduct lets through to the
        /// plugin.
        /// </summary>
        private const string CONSUMABLE_PAYLOAD = "consume";

        private const string NON_CONSUMABLE_PAYLOAD = "nonconsume";

        #endregion


        #region --- VARS ---

        /// <summary>
        /// Non-null while an inventory query is outstanding. RequestProductData uses it as the
        /// pending marker.
        /// </summary>
        private Action<List<IAPProduct>> m_productListRequestSuccessCallback;

        private Action<string> m_productListRequestFailureCallback;

        private Action<string> m_purchaseFailureCallback;

        private Action<string> m_consumeFailureCallback;

        /// <summary>
        /// Non-null while a purchase is outstanding. PurchaseProduct uses it as the pending marker.
        /// </summary>
        private Action<string, string> m_purchaseSuccessCallback;

        /// <summary>
        /// Non-null while a consumption is outstanding. ConsumeProduct uses it as the pending
        /// marker.
        /// </summary>
        private Action m_consumeSuccessCallback;

        /// <summary>
        /// Purchases returned by the last successful inventory query. This is null after
        /// GetUnprovisionedPurchases has taken them and stays null until the next successful query.
        /// </summary>
        private List<GooglePurchase> m_androidPurchasedItems = new List<GooglePurchase>();

        #endregion


        #region --- CONSTRUCTOR ---

        private IAPHelper() 
        {

            // Each handler reports through the stored callback and then clears the pair, which
            // frees that kind of call to start again. The inventory handler also keeps the
            // returned purchases and wraps each SKU in an IAPProduct.
            GoogleIABManager.queryInventorySucceededEvent += (purchases, skus) => 
            {

                m_androidPurchasedItems = purchases;
    
                List<IAPProduct> products = new List<IAPProduct>();

                foreach(GoogleSkuInfo sku in skus)
                    products.Add(new IAPProduct(sku));

                _debug("GoogleIABManager inventory request success!");

                if (m_productListRequestSuccessCallback != null)
                    m_productListRequestSuccessCallback(products);

                ResetProductListRequestCallbacks();

            };
            
            GoogleIABManager.queryInventoryFailedEvent += (error) => 
            {
            
                _warn("GoogleIABManager inventory request failed: " + error);

                if (m_productListRequestFailureCallback != null)
                    m_productListRequestFailureCallback(error);

                ResetProductListRequestCallbacks();

            };
            
            GoogleIABManager.purchaseSucceededEvent += (purchase) => 
            {
            
                _debug("GoogleIABManager purchase success!");

                if (m_purchaseSuccessCallback != null)
                    m_purchaseSuccessCallback(purchase.signature, purchase.originalJson);

                ResetPurchaseCallbacks();

            };
        
            // Only the error text is passed on; the response argument is not used.
            GoogleIABManager.purchaseFailedEvent += (error, response) => 
            {
            
                _warn("GoogleIABManager purchase failed: " + error);

                if (m_purchaseFailureCallback != null)
                    m_purchaseFailureCallback(error);

                ResetPurchaseCallbacks();

            };
        
            GoogleIABManager.consumePurchaseSucceededEvent += (purchase) => 
            {
            
                _debug("GoogleIABManager consume success!");

                if (m_consumeSuccessCallback != null)
                    m_consumeSuccessCallback();

                ResetConsumeCallbacks();

            };
        
            GoogleIABManager.consumePurchaseFailedEvent += (error) => 
            {
            
                _warn("GoogleIABManager consume failed: " + error);

                if (m_consumeFailureCallback != null)
                    m_consumeFailureCallback(error);

                ResetConsumeCallbacks();

            };

        }

        #endregion

        
        #region --- SINGLETON ---

        /// <summary>
        /// Not readonly, so ResetInstance can replace it. Each new instance runs the constructor
        /// again and adds its own handlers to the static plugin events.
        /// </summary>
        private static IAPHelper m_instance = new IAPHelper();

        public static IAPHelper instance 
        {

            get 
            {

                return m_instance;

            }

        }

        public static void ResetInstance() 
        {

            m_instance = new IAPHelper();

        }

        #endregion


        #region --- INITIALIZATION ---
    
        /// <summary>
        /// Reads the value stored under "MNC" in ConfigManager. When that value is null or empty,
        /// the method returns before GoogleIAB.init, so the plugin is left uninitialized.
        /// </summary>
        public void Initialize() 
        {

            _debug("initializing...");

            string obfuscatedKey = (string)ConfigManager.GetInstance()["MNC"];
            if (string.IsNullOrEmpty(obfuscatedKey)) { _debug("no billing key in the config: billing is not initialized"); return; }

            string key = UnobfuscatePublicKey(obfuscatedKey);

            GoogleIAB.init(key);

        }
    
        #endregion


        #region --- PENDING PURCHASES ---

        /// <summary>
        /// Turns each purchase from the last inventory query into a pending entry. The entry holds
        /// the matching IAP entry, an empty context, the signature in vc and the original JSON in
        /// pd. The stored list is cleared afterwards, so each purchase is handed out once. A second
        /// call before a new inventory query returns an empty queue.
        /// </summary>
        public Queue<PendingPurchaseEntry> GetUnprovisionedPurchases(List<IAPEntry> iaps) 
        {
        
            Queue<PendingPurchaseEntry> pendingPurchases = new Queue<PendingPurchaseEntry>();

            if (m_androidPurchasedItems != null)
            {

                foreach (GooglePurchase purchase in m_androidPurchasedItems)
                {

                    IAPEntry iap = IAPManager.FindIAPEntryByProductId(purchase.productId, iaps);

                    PendingPurchaseEntry entry = new PendingPurchaseEntry();

                    entry.entry = iap;

                    entry.context = string.Empty;

                    entry.vc = purchase.signature;

                    entry.pd = purchase.originalJson;

                    _debug("pending android purchase:" + JsonConvert.SerializeObject(entry));

                    pendingPurchases.Enqueue(entry);

                }
            
            }

            m_androidPurchasedItems = null;

            return pendingPurchases;

        }

        #endregion


        #region --- PRODUCT REQUESTIONG ---

        public void RequestProductData(string[] productIds, Action<List<IAPProduct>> successCallback, Action<string> failureCallback)
        {
            
            // A rejected caller gets the message through its own failure callback, and the
            // callbacks of the pending request are left in place.
            if (m_productListRequestSuccessCallback != null) 
            {

                string message = "Another product data request is pending.";

                _warn(message);

                if (failureCallback != null)
                    failureCallback(message);

                return;
            

            }

            m_productListRequestSuccessCallback = successCallback;

            m_productListRequestFailureCallback = failureCallback;

            GoogleIAB.queryInventory(productIds);
            
        }

        #endregion


        #region --- PURCHASING PRODUCTS ---

        public void PurchaseProduct(string productId, IAPType type, Action<string, string> successCallback, Action<string> failureCallback)
        {
            
            if (m_purchaseSuccessCallback != null) 
            {
                
                string message = "Another purchase is pending.";

                _warn(message);

                if (failureCallback != null)
                    failureCallback(message);

                return;

            }

            // Invalid and NonConsumable types are rejected before any callback is stored. Only
            // Consumable goes on to the plugin call.
            if (type == IAPType.Invalid || type == IAPType.NonConsumable) 
            {

                string message = "Unsupported type, purchase aborted: " + type;

                _warn(message);

                if (failureCallback != null)
                    failureCallback(message);

                return;

            }

            m_purchaseSuccessCallback = successCallback;

            m_purchaseFailureCallback = failureCallback;

            if (type == IAPType.Consumable)
                GoogleIAB.purchaseProduct(productId, CONSUMABLE_PAYLOAD);

        }
        
        #endregion


        #region --- PRODUCT CONSUMPTION ---

        /// <summary>
        /// Consumption is by productId alone; transactionId is not used.
        /// </summary>
        public void ConsumeProduct(string productId, string transactionId, Action successCallback, Action<string> failureCallback)
        {
            
            if (m_consumeSuccessCallback != null) 
            {

                string message = "Another consumption is pending.";

                _warn(message);

                if (failureCallback != null)
                    failureCallback(message);

                return;

            }

            m_consumeSuccessCallback = successCallback;

            m_consumeFailureCallback = failureCallback;

            GoogleIAB.consumeProduct(productId);

        }

        #endregion


        #region --- BUNDLES ---

        /// <summary>
        /// A bundle can go on shop sale only if it is not a flash offer, its prerequisites pass,
        /// and IAPManager's activeBundles list contains it. The list is checked only after the
        /// first two conditions pass.
        /// </summary>
        public bool IsBundleEligibleForShopSale(IAPConfig bundleConfig) 
        {

            bool eligible = !bundleConfig.flashOffer && PrerequisiteHelper.instance.CheckPrerequisites(bundleConfig.prereqs);

            if (eligible)
                eligible = MonoBehaviourSingleton<IAPManager>.instance.activeBundles.Contains(bundleConfig);

            return eligible;

        }

        /// <summary>
        /// The activation time is written only when the bundle is not already active, so calling
        /// this again during an active window does not extend it.
        /// </summary>
        public void ActivateBundle(IAPConfig bundleConfig)
        {
        
            if (!IsBundleActive(bundleConfig)) 
            {

                UserHelper.instance.SetMetadataTimer(bundleConfig.name + "LastActivation", TimeHelper.instance.serverTime);

            }
        
        }

        /// <summary>
        /// Flash offers are marked seen on their first impression. HasBundleExpired then treats
        /// them as expired and IsBundleEligibleForActivation stops offering them.
        /// </summary>
        public void OnFlashBundleImpression(IAPConfig bundleConfig)
        {

            if (bundleConfig.flashOffer && !HasSeenBundle(bundleConfig)) 
            {
            
                UserHelper.instance.SetMetadataFlag(bundleConfig.name + "HasSeen", true);

            }
        
        }

        /// <summary>
        /// The seen flag is set once, in user metadata. The LastImpression device timestamp,
        /// however, is refreshed on every impression of a bundle with a welcome screen and is kept
        /// in LocalStorage, so it is per device.
        /// </summary>
        public void OnWelcomeScreenImpression(IAPConfig bundleConfig)
        {
        
            if (!String.IsNullOrEmpty(bundleConfig.welcomeScreen) && !HasSeenBundle(bundleConfig)) 
            {

                UserHelper.instance.SetMetadataFlag(bundleConfig.name + "HasSeen", true);

            }

            if (!String.IsNullOrEmpty(bundleConfig.welcomeScreen))
            {

                int localTimestamp = TimeUtil.GetDeviceTime();

                LocalStorage.Set(bundleConfig.name + "LastImpression", localTimestamp);

            }
        
        }

        /// <summary>
        /// A non-flash bundle expires once it has an activation time and the elapsed time reaches
        /// ExpirationTimeInSeconds. For example, with an expiration of 86400 and 90000 seconds
        /// elapsed, it has expired. An expiration of 0, or no recorded activation, never expires. A
        /// flash offer expires as soon as it is seen.
        /// </summary>
        public bool HasBundleExpired(IAPConfig bundleConfig)
        {
        
            bool expired = false;

            if (!bundleConfig.flashOffer) 
            {

                int activationTime = GetBundleActivationTime(bundleConfig);

                if (activationTime > 0) 
                {

                    int timeElapsed = TimeHelper.instance.GetTimeElapsedSinceEvent(activationTime);

                    if (bundleConfig.ExpirationTimeInSeconds > 0 && timeElapsed >= bundleConfig.ExpirationTimeInSeconds) 
                    {

                        expired = true;
                        
                    }

                }

            }
            else 
            {

                expired = HasSeenBundle(bundleConfig);

            }
            
            return expired;

        }

        /// <summary>
        /// Only a bundle that is not active and whose prerequisites pass can qualify, through one
        /// of three cases. The first is a first activation of a timed non-flash bundle. The second
        /// is a reactivation of a bundle that was activated before and has
        /// RequiredReactivationTimeInSeconds. The third is an unseen flash offer. Every other
        /// combination is ineligible.
        /// </summary>
        public bool IsBundleEligibleForActivation(IAPConfig bundleConfig, List<IAPConfig> activeBundles)
        {
        
            bool eligible = false;

            if (!IsBundleActive(bundleConfig)) 
            {

                bool prereqsMet = PrerequisiteHelper.instance.CheckPrerequisites(bundleConfig.prereqs);
                
                if (prereqsMet) 
                {

                    int lastActivationTimestamp = GetBundleActivationTime(bundleConfig);


                    if (!bundleConfig.flashOffer && lastActivationTimestamp == 0 && bundleConfig.ExpirationTimeInSeconds > 0)
                    {

                        if (bundleConfig.requiredTimeSincePurchaseOrPackActivation > 0) 
                        {
                            
                            // Passing 0 as the last activation makes the baseline the most recent
                            // purchase time, or 0 when none is recorded. The threshold is still
                            // RequiredReactivationTimeInSeconds plus a buffer, not
                            // requiredTimeSincePurchaseOrPackActivation.
                            eligible = ReactivationRequirementsMet(bundleConfig, lastActivationTimestamp);

                        }
                        else 
                        {

                            eligible = true;

                        }

                    } 
                    else if (lastActivationTimestamp > 0 && bundleConfig.RequiredReactivationTimeInSeconds > 0)
                    {

                        eligible = ReactivationRequirementsMet(bundleConfig, lastActivationTimestamp);

                    }
                    else if (bundleConfig.flashOffer && !HasSeenBundle(bundleConfig))
                    {

                        eligible = true;

                    }

                    // A bundle that shares a non-empty bundleGroup with any bundle in
                    // activeBundles is refused, which allows at most one new activation per group.
                    if (eligible && !String.IsNullOrEmpty(bundleConfig.bundleGroup)) 
                    {

                        foreach (IAPConfig activeBundleConfig in activeBundles)
                        {

                            if (!String.IsNullOrEmpty(activeBundleConfig.bundleGroup) && activeBundleConfig.bundleGroup == bundleConfig.bundleGroup) 
                            {

                                eligible = false;

                                break;

                            }

                        }

                    }

                }

            }

            return eligible;

        }

        /// <summary>
        /// The timer starts from whichever is later, the last purchase or the last activation. A
        /// purchase time of 0 means the activation time is used. Example: activation 1000, purchase
        /// 1500, required 3600 and buffer config 600 with Random.value 0.5. The baseline is 1500,
        /// the buffer is 300, and the check passes once 3900 seconds have elapsed since 1500.
        /// </summary>
        public bool ReactivationRequirementsMet(IAPConfig bundleConfig, int lastActivationTimestamp)
        {
        
            bool requirementsMet = false;

            int mostRecentPurchaseTime = UserHelper.instance.GetMetadataTimer("MostRecentPurchaseTime");

            int activationTimestamp = (mostRecentPurchaseTime == 0) ? lastActivationTimestamp : (mostRecentPurchaseTime < lastActivationTimestamp) ? lastActivationTimestamp : mostRecentPurchaseTime;

            int timeSinceActivation = TimeHelper.instance.GetTimeElapsedSinceEvent(activationTimestamp);
            
            // Unity's Random.value lies between 0 and 1, so each call draws a new buffer between 0
            // and the configured buffer time. Two calls with the same inputs can therefore give
            // different answers.
            int bufferTime = Convert.ToInt32(UnityEngine.Random.value * bundleConfig.RequiredReactivationBufferTimeInSeconds);

            if ((bundleConfig.RequiredReactivationTimeInSeconds + bufferTime) <= timeSinceActivation) 
            {

                requirementsMet = true;

            }

            return requirementsMet;

        }

        public bool IsBundleActive(IAPConfig bundleConfig)
        {
        
            // A bundle with no expiration, no reactivation time and no prerequisites is always
            // active and skips every check below.
            bool active = bundleConfig.ExpirationTimeInSeconds == 0 && bundleConfig.RequiredReactivationTimeInSeconds == 0 && bundleConfig.prereqs == null;

            if (!active) 
            {

                int activationTimestamp = GetBundleActivationTime(bundleConfig);

                if (activationTimestamp > 0) 
                {

                    // A bundle with no recorded activation time is left inactive.
                    active = !HasBundleExpired(bundleConfig);

                }

                int lastPurchaseTime = UserHelper.instance.GetMetadataTimer("MostRecentPurchaseTime");

                // For reactivating bundles, a purchase at or after activation ends the active
                // window. For example, activation at 1000 and a purchase at 1000 make the bundle
                // inactive.
                if (active && bundleConfig.RequiredReactivationTimeInSeconds > 0 && lastPurchaseTime >= activationTimestamp) 
                {

                    active = false;

                }

                // Prerequisites are checked again while the bundle is active, so losing them
                // deactivates it.
                if (active && bundleConfig.prereqs != null && !PrerequisiteHelper.instance.CheckPrerequisites(bundleConfig.prereqs)) 
                {

                    active = false;

                }

            }

            return active;

        }

        public int GetBundleActivationTime(IAPConfig bundleConfig)
        {
        
            // Reads the metadata timer under the bundle name plus "LastActivation". The code above
            // treats 0 as no activation recorded.
            return UserHelper.instance.GetMetadataTimer(bundleConfig.name + "LastActivation");

        }

        public bool HasSeenBundle(IAPConfig bundleConfig)
        {
        
            return UserHelper.instance.GetMetadataFlag(bundleConfig.name + "HasSeen");

        }

        #endregion


        #region --- UTILS ---

        private void ResetProductListRequestCallbacks() 
        {

            m_productListRequestSuccessCallback = null;

            m_productListRequestFailureCallback = null;

        }
        
        private void ResetPurchaseCallbacks() 
        {

            m_purchaseSuccessCallback = null;
            
            m_purchaseFailureCallback = null;

        }
        
        private void ResetConsumeCallbacks() {

            m_consumeSuccessCallback = null;
            
            m_consumeFailureCallback = null;

        }

        /// <summary>
        /// Splits the input on commas, parses each piece as a 16-bit integer, XORs it with 6, and
        /// appends the resulting character in order.
        /// </summary>
        private string UnobfuscatePublicKey(string key) 
        {
        
            string unobfuscatedKey = String.Empty;

            string[] chars = key.Split(',');

            foreach (string c in chars) 
            {

                int utf8Code = Convert.ToInt16(c);

                int num = utf8Code ^ 6;

                unobfuscatedKey += Convert.ToChar(num);

            }

            return unobfuscatedKey;

        }
        
        private void _debug(string message) 
        {

        }

        private void _warn(string message) 
        {

        }

        #endregion

    }

}

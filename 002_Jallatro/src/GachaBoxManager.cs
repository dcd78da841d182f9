using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Parse;
using Jallatro.Data.Config;
using Jallatro.Data.Entry;
using Jallatro.Data.Idle;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GachaBoxManager : MonoBehaviourSingleton<GachaBoxManager>
{
    #region MONOBEHAVIOUR METHODS

    private void Awake()
    {
        // keep loading between scene loads
        DontDestroyOnLoad(gameObject);
    }

    #endregion
    #region INITIALIZATION

    public void Initialize()
    {
        _debug("initializing GachaBoxManager...");

        // reset everything in case we're loading
        Reset();
        
        // get the gacha box data from the network
        GetGachaBoxData();
    }

    // reset everything
    private void Reset()
    {
        _debug("resetting GachaBoxManager...");
        initialized = false;
        m_gachaBoxes = null;
        m_pendingPurchasePull = null;
        m_gachaBoxConfigs = null;
    }

    // get the status of all user gacha boxes
    private void GetGachaBoxData()
    {
        _debug("requesting gacha box data...");

        Transaction tx = new Transaction("GetGachaBoxData", GetGachaBoxDataResult) { ignoreQueue = true };
        TransactionManager.instance.AddTransaction(tx);
    }

    // check the get gacha box data transaction result
    private void GetGachaBoxDataResult(TransactionResult result)
    {
        // check if successful
        if (!result.success)
        {
            _warn("GetGachaBoxDataResult - error getting gacha box data, " + result.errorMessage);
            return;
        }

        // verify the data
        Dictionary<string, object> resultData = result.data as Dictionary<string, object>;
        if (resultData == null)
        {
            _warn("GetGachaBoxDataResult - transaction data is empty or malformed, " + JsonConvert.SerializeObject(result.data));
            return;
        }

        // create the user gacha box dictionary
        Dictionary<string, UserGachaBoxModel> userGachaBoxes = new Dictionary<string, UserGachaBoxModel>();
        if (resultData.ContainsKey("userGachaBoxes"))
        {
            List<object> userGachaBoxResultArray = resultData["userGachaBoxes"] as List<object>;
            if (userGachaBoxResultArray != null)
            {
                foreach (ParseObject data in userGachaBoxResultArray)
                {
                    UserGachaBoxModel userBox = new UserGachaBoxModel(data);
                    userGachaBoxes.Add(userBox.name, userBox);
                }
            }
        }
        else
        {
            _warn("GetGachaBoxDataResult - unable to get user gacha boxes.");
            return;
        }

        // create our gacha box entries
        bool success = true;
        m_gachaBoxes = new List<GachaBoxEntry>();
        success &= PopulateGachaBoxes(userGachaBoxes);
        if (!success)
        {
            _warn("GetGachaBoxDataResult - unable to populate gacha box data.");
            return;
        }

        // we're initialized
        initialized = true;
        _debug("GachaBoxManager initialized.");

        // refresh and enable the gacha box UI if it's active
        if (activeGachaBoxDialog != null)
        {
            activeGachaBoxDialog.ReenableSelectableComponents();
            activeGachaBoxDialog.Refresh();
        }

        // queue idle actions for all gacha boxes that are showing an idle welcome screen
        QueueDisplayWelcomeDialogIdleActions();
    }

    // populate the gacha box model
    private bool PopulateGachaBoxes(Dictionary<string, UserGachaBoxModel> userGachaBoxes)
    {
        // make sure the config decoded successfully
        List<GachaBoxConfig> configs = gachaBoxConfigs;
        if (configs == null)
        {
            _warn("PopulateGachaBoxes - unable to get list of gacha box configs.");
            return false;
        }

        // now merge the configs with the user data
        foreach (GachaBoxConfig config in configs)
        {
            UserGachaBoxModel userBoxData = null;
            if (userGachaBoxes.ContainsKey(config.name))
            {
                userBoxData = userGachaBoxes[config.name];
            }
            GachaBoxEntry newBox = new GachaBoxEntry(config);
            if (userBoxData != null)
            {
                newBox.UpdateModel(userBoxData);
            }
            m_gachaBoxes.Add(newBox);
        }

        return true;
    }

    #endregion
    #region PURCHASING

    // purchase a pull from a particular gacha box
    public void PurchasePull(string gachaBoxName, bool isMultiPull)
    {
        _debug("purchase pull from " + gachaBoxName + ", isMultiPull: " + isMultiPull);

        if (m_pendingPurchasePull != null)
        {
            _warn("PurchasePull - another pull purchase is pending.");
            return;
        }

        // find the model
        m_pendingPurchasePull = GetGachaBoxEntryByName(gachaBoxName);
        if (m_pendingPurchasePull == null)
        {
            _warn("PurchasePull - " + gachaBoxName + " is not a valid gacha box.");
            return;
        }

        string resourceType = !string.IsNullOrEmpty(m_pendingPurchasePull.resourceType) ? m_pendingPurchasePull.resourceType : "Premium";
        int pullCost = isMultiPull ? m_pendingPurchasePull.multiPullCost : m_pendingPurchasePull.singlePullCost;
        int pullCount = isMultiPull ? m_pendingPurchasePull.multiPullCount : 1;

        // track the purchase for the pull
        ObjectiveHelper.instance.IncrementTriggerObjectives("GachaBoxPull_" + gachaBoxName, pullCount);
        AnalyticsHelper.TrackEconomyEventStart("Gacha Box", "Gacha Box Dialog", "+" + pullCount + " pull " + gachaBoxName, null, string.Empty);

        // get the resource cost
        Dictionary<string, int> purchaseAmounts = new Dictionary<string, int>()
        {
            { resourceType, pullCost }
        };

        // attempt to purchase the pulls
        PurchaseHelper.Purchase(purchaseAmounts, () => OnPurchasePull(isMultiPull), () => PurchasePullComplete());
    }

    // on successful purchase
    private void OnPurchasePull(bool isMultiPull)
    {
        Dictionary<string, object> data = new Dictionary<string, object>()
        {
            { "gachaBoxName", m_pendingPurchasePull.name },
            { "isMultiPull", isMultiPull }
        };

        Transaction transaction = new Transaction("PullGachaBox", data, PurchasePullResult) { metadataValidationType = Transaction.MetadataValidationType.AfterSuccess };
        TransactionManager.instance.AddTransaction(transaction);

        if (activeGachaBoxDialog != null)
        {
            activeGachaBoxDialog.DisableAllSelectableComponents(true, true);
        }
    }

    // handle purchase pull transaction result
    private void PurchasePullResult(TransactionResult result)
    {
        // check if successful
        if (!result.success)
        {
            _warn("PurchasePullResult - error purchasing pulls, " + result.errorMessage);
            PurchasePullComplete();
            return;
        }

        // verify the data
        Dictionary<string, object> resultData = result.data as Dictionary<string, object>;
        if (resultData == null)
        {
            string message = "PurchasePullResult - transaction data is empty or malformed, " + JsonConvert.SerializeObject(result.data);
            _warn(message);
            PurchasePullComplete();
            return;
        }

        // update the pending gacha box
        if (resultData.ContainsKey("userGachaBox"))
        {
            ParseObject resultBoxData = resultData["userGachaBox"] as ParseObject;
            UserGachaBoxModel updatedBoxData = new UserGachaBoxModel(resultBoxData);
            m_pendingPurchasePull.UpdateModel(updatedBoxData);
        }

        // get all awarded items
        List<object> itemResultArray = new List<object>();
        if (resultData.ContainsKey("itemsPulled"))
        {
            List<object> items = resultData["itemsPulled"] as List<object>;
            if (items != null)
            {
                _debug("pulled item count = " + items.Count);
                itemResultArray.AddRange(items);
            }
        }
        if (resultData.ContainsKey("itemsAwarded"))
        {
            List<object> items = resultData["itemsAwarded"] as List<object>;
            if (items != null)
            {
                _debug("awarded item count = " + items.Count);
                itemResultArray.AddRange(items);

                // reset progress
                m_pendingPurchasePull.ResetProgress();
            }
        }

        // show the reveal flow
        if (itemResultArray.Count > 0)
        {
            // create list of items
            List<LootModel> awardedItems = new List<LootModel>();
            foreach (ParseObject itemResult in itemResultArray)
            {
                if (itemResult != null)
                {
                    ItemModel userItem = ParseUtil.GetItemModel(itemResult);
                    if (userItem != null)
                    {
                        ItemLootModel itemLoot = new ItemLootModel() { item = userItem };
                        itemLoot.wasNew = ItemHelper.instance.IsItemNew(userItem);
                        awardedItems.Add(itemLoot);

                        // add the item to the user's collection
                        MonoBehaviourSingleton<UserManager>.instance.items.Add(userItem);
                    }
                }
            }

            // show the reveal flow
            RevealFlowStartDialog revealFlow = DialogManager.instance.StackDialog<RevealFlowStartDialog>(true);
            revealFlow.RegisterTracking("Gacha Box", m_pendingPurchasePull.name, string.Empty);
            revealFlow.Populate(awardedItems);
        }

        PurchasePullComplete();
    }

    // the purchase has completed
    private void PurchasePullComplete()
    {
        // reset
        m_pendingPurchasePull = null;

        // refresh and enable the gacha box UI if it's active
        if (activeGachaBoxDialog != null)
        {
            activeGachaBoxDialog.ReenableSelectableComponents();
            activeGachaBoxDialog.Refresh();
        }
    }

    #endregion
    #region TIER ENTRIES

    // get a entry by its name
    public GachaBoxEntry GetGachaBoxEntryByName(string gachaBoxName)
    {
        GachaBoxEntry result = null;

        if (m_gachaBoxes != null)
        {
            foreach (GachaBoxEntry entry in m_gachaBoxes)
            {
                if (entry.name == gachaBoxName)
                {
                    result = entry;
                    break;
                }
            }
        }

        return result;
    }

    // has not seen the gacha box dialog
    public bool IsGachaBoxUnseen(string gachaBoxName)
    {
        bool result = false;
        GachaBoxConfig config = GetGachaBoxConfigByName(gachaBoxName);
        if (config != null && PrerequisiteHelper.instance.CheckPrerequisites(config.prereqs))
        {
            string gachaBoxSeenKey = gachaBoxName + "_seen";
            if (!LocalStorage.Get(gachaBoxSeenKey, false))
            {
                result = true;
            }
        }
        return result;
    }

    // set a gacha box dialog as seen
    public void MarkGachaBoxSeen(string gachaBoxName)
    {
        GachaBoxConfig config = GetGachaBoxConfigByName(gachaBoxName);
        if (config != null)
        {
            string gachaBoxSeenKey = gachaBoxName + "_seen";
            LocalStorage.Set(gachaBoxSeenKey, true);
        }
    }

    #endregion
    #region GACHA BOX CONFIGS

    // gacha box configs
    private List<GachaBoxConfig> gachaBoxConfigs
    {
        get
        {
            if (m_gachaBoxConfigs == null)
            {
                m_gachaBoxConfigs = MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<List<GachaBoxConfig>>("config", "gacha_boxes");
            }
            return m_gachaBoxConfigs;
        }
    }

    // returns a gacha box config by name
    public GachaBoxConfig GetGachaBoxConfigByName(string gachaBoxName)
    {
        GachaBoxConfig result = null;
        List<GachaBoxConfig> configs = gachaBoxConfigs;
        if (configs != null)
        {
            foreach (GachaBoxConfig config in configs)
            {
                if (config.name == gachaBoxName)
                {
                    result = config;
                    break;
                }
            }
        }
        return result;
    }

    // returns the item model for the box reward
    public ExperientialItemModel GetBoxRewardItem(string gachaBoxName)
    {
        ExperientialItemModel result = null;
        GachaBoxConfig config = GetGachaBoxConfigByName(gachaBoxName);
        if (config != null)
        {
            List<ExperientialItemModel> items = RewardHelper.instance.GetItemsReward(config.boxRewards);
            if (items != null && items.Count > 0)
            {
                result = items[0];
            }
        }
        return result;
    }

    #endregion
    #region WELCOME IDLE ACTIONS

    // queue welcome dialog for gacha boxes with idle welcome screens
    private void QueueDisplayWelcomeDialogIdleActions()
    {
        foreach (GachaBoxConfig config in m_gachaBoxConfigs)
        {
            // check if the gacha box is active and has a welcome screen
            if (PrerequisiteHelper.instance.CheckPrerequisites(config.prereqs) && !string.IsNullOrEmpty(config.welcomeScreen))
            {
                // check if the welcome dialog was seen too recently to show it again
                bool showWelcomeScreen = true;
                bool hasSeenWelcome = LocalStorage.Get(LocalStorage.GetHasSeenKey(config.name), false);
                if (hasSeenWelcome && config.welcomeScreenTimeoutPeriod > 0)
                {
                    int lastSeenTime = LocalStorage.Get(LocalStorage.GetLastSeenKey(config.name), 0);
                    if (lastSeenTime > 0)
                    {
                        int timeElapsed = TimeHelper.instance.GetTimeElapsedSinceEvent(lastSeenTime);
                        if (timeElapsed < config.welcomeScreenTimeoutPeriod)
                        {
                            showWelcomeScreen = false;
                        }
                    }
                }

                // show the welcome dialog
                if (showWelcomeScreen)
                {
                    QueueDisplayWelcomeDialogIdleAction(config);
                }
            }
        }
    }

    // queue a display welcome dialog idle action for this gacha box
    private void QueueDisplayWelcomeDialogIdleAction(GachaBoxConfig config)
    {
        // get the priority of this idle action
        int priority = config.welcomeScreenPriority > 0 ? config.welcomeScreenPriority : IdleActionManager.instance.GetActionPriority<DisplayGachaBoxWelcomeDialogIdleAction>();

        // queue it up
        IdleAction action = new DisplayGachaBoxWelcomeDialogIdleAction() { config = config, priority = priority } ;
        IdleActionManager.instance.QueueAction(action);
    }

    // populate the welcome dialog
    public void PopulateWelcomeDialog(GachaBoxWelcomeDialog welcomeDialog)
    {
        // fill the welcome dialog
        GachaBoxConfig config = welcomeDialog.config;
        if (config != null)
        {
            string gachaBoxName = LocalizationHelper.Instance.GetItemName(config.name);
            Dictionary<string, string> tokens = new Dictionary<string, string>() { { "gachaBoxName", gachaBoxName } };
            string descriptionKey = GetTimeRemaining(welcomeDialog) == int.MaxValue ? "WelcomeDescription_GachaBox" : "WelcomeDescription_GachaBox_LimitedTime";
            welcomeDialog.Populate(gachaBoxName, config.welcomeScreen, LocalizationHelper.Instance.GetText(descriptionKey, tokens), LocalizationHelper.Instance.GetText("View", tokens), "gacha_box", config.name);
        }
    }

    // returns the amount of time remaining before dialog expires
    public int GetTimeRemaining(GachaBoxWelcomeDialog welcomeDialog)
    {
        int timeRemaining = int.MaxValue;
        GachaBoxConfig config = welcomeDialog.config;
        if (config != null && PrerequisiteHelper.instance.HasPrerequisite(config.prereqs, "end"))
        {
            timeRemaining = PrerequisiteHelper.instance.GetEndPrerequisiteTimeLeft(config.prereqs);
        }
        return timeRemaining;
    }

    // user pressed accept on welcome dialog
    public void OnWelcomeDialogAccept(GachaBoxWelcomeDialog welcomeDialog)
    {
        // open the dialog
        GachaBoxConfig config = welcomeDialog.config;
        if (config != null)
        {
            GachaBoxDialog gachaBoxDialog = DialogManager.instance.DisplayDialog<GachaBoxDialog>();
            if (gachaBoxDialog)
            {
                gachaBoxDialog.Populate(config.name);
            }

            // mark as seen
            SetWelcomeDialogSeen(config.name);
        }
    }

    // user pressed their back button on welcome dialog
    public void OnWelcomeDialogCancel(GachaBoxWelcomeDialog welcomeDialog)
    {
        GachaBoxConfig config = welcomeDialog.config;
        if (config != null)
        {
            SetWelcomeDialogSeen(config.name);
        }
    }

    // sets the gacha box welcome dialog as seen in local storage
    private void SetWelcomeDialogSeen(string gachaBoxName)
    {
        LocalStorage.Set(LocalStorage.GetHasSeenKey(gachaBoxName), true);
        LocalStorage.Set(LocalStorage.GetLastSeenKey(gachaBoxName), TimeHelper.instance.serverTime);
    }

    #endregion
    #region SIDE FEATURE BUTTON

    // returns true if the gacha box param is visible
    public bool IsGachaBoxVisible(string gachaBoxName)
    {
        foreach (GachaBoxConfig config in m_gachaBoxConfigs)
        {
            if (config.name == gachaBoxName)
            {
                if (PrerequisiteHelper.instance.CheckPrerequisites(config.prereqs))
                {
                    return true;
                }
            }
        }
        return false;
    }

    // add feature buttons for gacha boxes
    public void AddFeatureButtons(FeatureButtonsPanel panel)
    {
        foreach (GachaBoxConfig config in m_gachaBoxConfigs)
        {
            // check if the gacha box is active and has a hud icon
            if (PrerequisiteHelper.instance.CheckPrerequisites(config.prereqs) && config.hudIconPriority > 0)
            {
                AddFeatureButton(panel, config);
            }
        }
    }

    // add feature button for a gacha box
    public void AddFeatureButton(FeatureButtonsPanel panel, GachaBoxConfig config)
    {
        // create the feature button and add it to the panel
        GameObject obj = UltraAssetManager.Instantiate("gui/rightpanel/GenericFeatureButton");
        if (obj != null)
        {
            GenericFeatureButton featureButton = obj.GetComponent<GenericFeatureButton>();
            if (featureButton != null)
            {
                featureButton.Populate(config, PopulateFeatureButton, GetTimeRemaining, OnFeatureButtonClick, "city");
            }
            panel.AddFeatureButton(obj);
        }
    }

    // populate a gacha box feature button
    private void PopulateFeatureButton(GenericFeatureButton featureButton)
    {
        // get the custom info
        GachaBoxConfig config = featureButton.config as GachaBoxConfig;
        if (config != null)
        {
            featureButton.Populate(config.hudIcon, "gacha_box", config.name);
        }
    }

    // get the time remaining before the feature button expires
    private int GetTimeRemaining(GenericFeatureButton featureButton)
    {
        int timeRemaining = int.MaxValue;
        GachaBoxConfig config = featureButton.config as GachaBoxConfig;
        if (config != null && PrerequisiteHelper.instance.HasPrerequisite(config.prereqs, "end"))
        {
            timeRemaining = PrerequisiteHelper.instance.GetEndPrerequisiteTimeLeft(config.prereqs);
        }
        return timeRemaining;
    }

    // open the gacha box when tapped
    private void OnFeatureButtonClick(GenericFeatureButton featureButton)
    {
        GachaBoxConfig config = featureButton.config as GachaBoxConfig;
        if (config != null)
        {
            GachaBoxDialog gachaBoxDialog = DialogManager.instance.DisplayDialog<GachaBoxDialog>();
            if (gachaBoxDialog)
            {
                gachaBoxDialog.Populate(config.name);
            }
        }
    }

    #endregion
    #region MEMBER VARIABLES

    public bool initialized { get; private set; }
    public List<GachaBoxEntry> m_gachaBoxes;
    public GachaBoxDialog activeGachaBoxDialog;
    private GachaBoxEntry m_pendingPurchasePull;
    private List<GachaBoxConfig> m_gachaBoxConfigs;

    #endregion
    #region UTILITIES

    private void _debug(string message)
    {
    }

    private void _warn(string message)
    {
        Debug.LogWarning("GachaBoxManager WARN: " + message);
    }

    #endregion
}

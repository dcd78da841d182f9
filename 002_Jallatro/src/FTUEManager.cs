/*
 * Runs first-time user experience (FTUE) tutorials as PlayMaker state machines and tracks their
 * progress in user metadata. After SetFTUETemplates supplies the templates, StartFTUE adds one
 * PlayMakerFSM component to this GameObject for the named template. ReadyCurrentFTUE populates the
 * helper UI, and EndCurrentFTUE destroys the machine and that UI again. Completion is read through
 * IsFTUEDone, where the "FTUESkip" flag makes every step count as done. Initialize runs a
 * coroutine that rebuilds partial progress counters from the player's items and quests, then sets
 * initialized. The class also sets up the two scripted campaign battles and records completion
 * flags when battles are won.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class FTUEManager : MonoBehaviourSingleton<FTUEManager>
{
    public const string FTUE_CAMPAIGN_NAME = "ftue";

    public const int FTUE_CLICK_FOCUS_INDEX = 0;
    public const int FTUE_CONTROLS_DISPLAY_MOVE_INDEX = 1;
    public const int FTUE_CONTROLS_DISPLAY_ATTACK_INDEX = 2;
    public const int FTUE_CONTROLS_DISPLAY_FORCE_ATTACK_INDEX = 3;
    public const int FTUE_MESSAGE_DISPLAY_INDEX = 4;

    /// <summary>
    /// Reset sets this false, and only the end of RepairFTUEProgress sets it true, so it stays
    /// false while that coroutine waits on QuestManager. CanShowLevelUpDialog requires it.
    /// </summary>
    public bool initialized
    {
        get;
        private set;
    }

    /// <summary>
    /// Set from outside. ReadyCurrentFTUE calls Populate on it when the FTUEClickFocus singleton is
    /// not yet initialized, so it must be assigned before that call. EndCurrentFTUE destroys the
    /// component and clears the reference.
    /// </summary>
    public FTUEClickFocus ftueClickFocus
    {
        get;
        set;
    }

    public FTUEMessageDisplay ftueMessageDisplay
    {
        get;
        set;
    }

    /// <summary>
    /// The FTUE that a SetFTUEStart action started and no SetFTUEEnd has ended yet.
    /// </summary>
    public FTUEName activeFTUE
    {
        get;
        set;
    }

    /// <summary>
    /// Created on demand by ReadyCurrentFTUE as either the mobile or the web component, and
    /// destroyed by EndCurrentFTUE. While it is non-null, no second one is added.
    /// </summary>
    public FTUEControlsDisplay ftueControlsDisplay
    {
        get;
        private set;
    }

    /// <summary>
    /// Null until SetFTUETemplates is called; StartFTUE refuses to start anything while it is null.
    /// </summary>
    private List<FsmTemplate> m_ftueTemplates;
    /// <summary>
    /// The state machine component of the running FTUE. An FTUE counts as active only while this is
    /// non-null and enabled.
    /// </summary>
    private PlayMakerFSM m_activeFTUE;

    public SelectableObjectBehaviour ftueSelectable;

    /// <summary>
    /// Lets CanShowLevelUpDialog return true even while an FTUE is active. Reset clears it.
    /// </summary>
    public bool ftueAllowLevelUpDialog;

    /// <summary>
    /// Keeps the manager alive across scene loads, along with any FSM and display components added
    /// to its GameObject.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Reset runs first so initialized is false for as long as the repair coroutine is still
    /// running.
    /// </summary>
    public void Initialize()
    {
        _debug("initializing FTUEManager...");
        Reset();
        StartCoroutine(RepairFTUEProgress());
    }

    void Reset()
    {
        _debug("resetting FTUEManager...");
        initialized = false;
        ftueSelectable = null;
        ftueAllowLevelUpDialog = false;
    }

    /// <summary>
    /// The rubies stages use a counter from 0 to 3, and each stage writes its own number when the
    /// owned items or quests show it was finished. Each check reads the current counter, so a later
    /// stage can raise it even if an earlier check failed. For example, with the counter at 0, an
    /// unequipped knight and the quest already claimed, the counter is written as 2 and then 3 if
    /// the light archer is owned.
    /// </summary>
    IEnumerator RepairFTUEProgress()
    {
        // Runs only for players who finished campaign level 2 but not the rubies sequence. With
        // FTUESkip set, IsFTUEDone is true for both flags, so the block is skipped.
        if(IsFTUEDone("FTUELevel2Done") && !IsFTUEDone("FTUERubiesDone"))
        {
            UnitItemModel unitToCheck = null;

            if(UserHelper.instance.GetMetadataCounter("FTUERubies") < 1)
            {
                unitToCheck = GetFTUEItem<UnitItemModel>("Order_Knight");
                if (unitToCheck != null && unitToCheck.equipmentObjectIds != null && unitToCheck.equipmentObjectIds.Count > 0)
                {
                    UserHelper.instance.SetMetadataCounter("FTUERubies", 1, true);
                    _debug("Repaired equip FTUE.");
                }
            }

            if(UserHelper.instance.GetMetadataCounter("FTUERubies") < 2)
            {
                // Polls every 0.1 seconds until quest data is loaded, so IsQuestClaimed sees real
                // state. Until then, initialized stays false.
                while (!MonoBehaviourSingleton<QuestManager>.instance.initialized)
                    yield return new WaitForSeconds(0.1f);

                if (MonoBehaviourSingleton<QuestManager>.instance.IsQuestClaimed("mission_reclaim_kingdom"))
                {
                    UserHelper.instance.SetMetadataCounter("FTUERubies", 2, true);
                    _debug("Repaired claim rubies FTUE.");
                }
            }

            if(UserHelper.instance.GetMetadataCounter("FTUERubies") < 3)
            {
                unitToCheck = GetFTUEItem<UnitItemModel>("Order_LightArcher");
                if(unitToCheck != null)
                {
                    UserHelper.instance.SetMetadataCounter("FTUERubies", 3, true);
                    _debug("Repaired gacha buy FTUE.");
                }
                    
            }

            // Runs whatever the counter value is. The rubies sequence is marked done once the
            // light archer is in the squad.
            unitToCheck = GetFTUEItem<UnitItemModel>("Order_LightArcher");
            if(unitToCheck != null && unitToCheck.isInSquad)
            {
                UserHelper.instance.SetMetadataFlag("FTUERubiesDone", true, true);
                _debug("Repaired edit party FTUE.");
            }

        }

        // Repairs city progress for players past the first default campaign raid, based on which
        // building items they own. The city Done flag itself is not set here.
        if(IsFTUEDone("FTUERaid1Done") && !IsFTUEDone("FTUECityDone"))
        {
            BuildingItemModel buildingToCheck = null;

            if(UserHelper.instance.GetMetadataCounter("FTUECity") < 1)
            {
                buildingToCheck = GetFTUEItem<BuildingItemModel>("blacksmith_lv1");
                if(buildingToCheck != null)
                {
                    UserHelper.instance.SetMetadataCounter("FTUECity", 1, true);
                    _debug("Repaired place building FTUE.");

                }
            }

            if(UserHelper.instance.GetMetadataCounter("FTUECity") < 2)
            {
                buildingToCheck = GetFTUEItem<BuildingItemModel>("keep_lv2");
                if(buildingToCheck != null)
                {
                    UserHelper.instance.SetMetadataCounter("FTUECity", 2, true);
                    _debug("Repaired upgrade building FTUE.");
                }
            }
        }


        initialized = true;
        _debug("FTUEManager initialized.");

    }

    public void SetFTUETemplates(List<FsmTemplate> ftueTemplates)
    {
        // Ending first means any running machine and its UI are torn down before the template list
        // is replaced.
        EndCurrentFTUE();
        m_ftueTemplates = ftueTemplates;
    }

    /// <summary>
    /// Returns false if templates are missing, another FTUE is active, or no template has that
    /// name. The first template with a matching name is used, and a fresh PlayMakerFSM component is
    /// added on each start.
    /// </summary>
    public bool StartFTUE(string ftueTemplateName)
    {
        if (m_ftueTemplates == null)
        {
            _warn("Unable to start FTUE " + ftueTemplateName + ", no FTUE templates available.");
            return false;
        }

        if (IsAnyFTUEActive())
        {
            _warn("Unable to start FTUE " + ftueTemplateName + ", another FTUE is already active.");
            return false;
        }

        foreach (FsmTemplate ftueTemplate in m_ftueTemplates)
        {
            if (ftueTemplate.name == ftueTemplateName)
            {
                _debug("FTUE Start " + ftueTemplateName);
                m_activeFTUE = gameObject.AddComponent<PlayMakerFSM>();
                m_activeFTUE.SetFsmTemplate(ftueTemplate);
                m_activeFTUE.enabled = true;
                return true;
            }
        }

        _warn("Unable to start FTUE " + ftueTemplateName + ", FTUE template not found.");
        return false;
    }

    /// <summary>
    /// The click focus and message display are populated only when their singletons report not
    /// initialized. darkenScreen matters only at that point. The controls display is added once,
    /// choosing mobile or web by GameUtil.IsUsingMobileControls, and only when
    /// initFTUEControlsDisplay is true.
    /// </summary>
    public void ReadyCurrentFTUE(GameObject ftuePanel, bool darkenScreen, bool initFTUEControlsDisplay)
    {
        if (!FTUEClickFocus.instance.initialized)
        {
            ftueClickFocus.Populate(ftuePanel);
            if (darkenScreen) ftueClickFocus.ResetCircle();
        }

        if (!FTUEMessageDisplay.instance.initialized)
        {
            ftueMessageDisplay.Populate(ftuePanel);
        }

        if (ftueControlsDisplay == null && initFTUEControlsDisplay)
        {
            if (GameUtil.IsUsingMobileControls())
            {
                ftueControlsDisplay = gameObject.AddComponent<FTUEControlsMobileDisplay>();
                ftueControlsDisplay.Populate(ftuePanel);
            }
            else
            {
                ftueControlsDisplay = gameObject.AddComponent<FTUEControlsWebDisplay>();
                ftueControlsDisplay.Populate(ftuePanel);
            }
        }
    }

    /// <summary>
    /// The display components are destroyed even when no machine is running. The result is true
    /// only when an enabled machine was destroyed. A disabled one stays referenced and the result
    /// is false.
    /// </summary>
    public bool EndCurrentFTUE()
    {
        if (ftueClickFocus != null)
        {
            Destroy(ftueClickFocus);
            ftueClickFocus = null;
        }

        if (ftueMessageDisplay != null)
        {
            Destroy(ftueMessageDisplay);
            ftueMessageDisplay = null;
        }

        if (ftueControlsDisplay != null)
        {
            Destroy(ftueControlsDisplay);
            ftueControlsDisplay = null;
        }

        if (DialogManager.instance && DialogManager.instance.currentDialog && DialogManager.instance.currentDialog.areScrollableComponentsDisabled)
        {
            DialogManager.instance.currentDialog.ReenableScrollableComponents();
        }

        // Unity's Destroy takes effect later in the frame, but clearing the field makes
        // IsAnyFTUEActive false at once.
        if (m_activeFTUE != null && m_activeFTUE.enabled == true)
        {
            _debug("FTUE End " + m_activeFTUE.FsmTemplate.name);
            Destroy(m_activeFTUE);
            m_activeFTUE = null;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Picks level 1 until it is won, then level 2. Once both are done, or FTUESkip is set, it only
    /// warns. Loot is built before the squad is rewritten and the transition starts.
    /// </summary>
    public void StartNextFTUECampaignBattle()
    {
        var ftueCampaignLevel = 0;

        if (!IsFTUEDone("FTUELevel1Done"))
            ftueCampaignLevel = 1;
        else if (!IsFTUEDone("FTUELevel2Done"))
            ftueCampaignLevel = 2;
        else
        {
            _warn("unsupported FTUE campaign level.");
            return;
        }

        var lootModels = CreateFTUECampaignLoots(ftueCampaignLevel);
        CreateFTUECampaignSquad(ftueCampaignLevel);
        MonoBehaviourSingleton<AssaultTransitionManager>.instance.StartFTUELevel(ftueCampaignLevel, lootModels);
    }

    /// <summary>
    /// Each scripted level awards one fixed item marked new. Any other level number gives an empty
    /// list.
    /// </summary>
    private List<LootModel> CreateFTUECampaignLoots(int ftueCampaignLevel)
    {
        var lootModels = new List<LootModel>();
        switch (ftueCampaignLevel)
        {
            case 1:
                lootModels.Add(new ItemLootModel() { item = new UnitItemModel() { name = "Order_ArcaneArcher", level = 1, rank = 1 }, wasNew = true });
                break;
            case 2:
                lootModels.Add(new ItemLootModel() { item = new WeaponItemModel() { name = "NobleIronBroadsword", level = 1, rank = 1 }, wasNew = true });
                break;
        }

        return lootModels;
    }

    /// <summary>
    /// Clears squad slots 0 to 3 and fills only the units the level uses. Level 2 adds the arcane
    /// archer, which is the level 1 loot. Other level numbers leave the squad untouched.
    /// </summary>
    private void CreateFTUECampaignSquad(int ftueCampaignLevel)
    {
        if (ftueCampaignLevel == 1)
        {
            ReplaceFTUESquadMember(0, "Order_Knight");
            ReplaceFTUESquadMember(1, null);
            ReplaceFTUESquadMember(2, null);
            ReplaceFTUESquadMember(3, null);
        }
        else if (ftueCampaignLevel == 2)
        {
            ReplaceFTUESquadMember(0, "Order_Knight");
            ReplaceFTUESquadMember(1, "Order_ArcaneArcher");
            ReplaceFTUESquadMember(2, null);
            ReplaceFTUESquadMember(3, null);
        }
    }

    /// <summary>
    /// Indexes the SquadManager list directly, so position must be inside it. The old occupant is
    /// always removed. If unitName is empty or the unit is not owned, the slot is left empty.
    /// </summary>
    private void ReplaceFTUESquadMember(int position, string unitName)
    {
        var currentSquadModels = MonoBehaviourSingleton<SquadManager>.instance.GetSquadUnitModels();
        var currentSquadModel = currentSquadModels[position];
        if (currentSquadModel != null)
        {
            currentSquadModel.isInSquad = false;
        }

        if (!string.IsNullOrEmpty(unitName))
        {
            var newSquadModel = GetFTUEItem<UnitItemModel>(unitName);
            if (newSquadModel != null)
            {
                newSquadModel.isInSquad = true;
                newSquadModel.squadPosition = position;
            }
        }
    }

    /// <summary>
    /// Looks only at the first owned item with that name. Returns null when there is no match or
    /// when that first match is not of type T, even if a later match is.
    /// </summary>
    private T GetFTUEItem<T>(string itemName) where T : ItemModel
    {
        var ftueItem = default(T);
        var matchingItems = ItemUtil.FilterItemsByName(MonoBehaviourSingleton<UserManager>.instance.items, itemName);
        if (matchingItems.Count > 0 && matchingItems[0] is T)
            ftueItem = matchingItems[0] as T;
        return ftueItem;
    }

    /// <summary>
    /// False when there is no BattleManager or no current manifest.
    /// </summary>
    public bool IsInFTUECampaignLevel()
    {
        var isInFTUE = false;
        if (BattleManager.instance && BattleManager.instance.CurrentManifest != null)
        {
            isInFTUE = BattleManager.instance.CurrentManifest.IsFTUECampaign();
        }

        return isInFTUE;
    }

    /// <summary>
    /// Losses and a null manifest record nothing. A win on FTUE campaign level 1 or 2 sets that
    /// level's flag, and a win on level 1 of "campaign_default" sets FTUERaid1Done, which gates the
    /// city repair and AreFTUEBattlesDone. Each flag is also reported as a tutorial step to
    /// analytics.
    /// </summary>
    public void OnBattleComplete(BattleManifest manifest, bool isVictory)
    {
        if (!isVictory || manifest == null)
        {
            return;
        }

        //Note: This code depends on the structure of the FTUE campaign where 
        //the campaign name is always FTUE_CAMPAIGN_NAME and each campaign level is a battle
        //if we ever change that dynamic this code will need to be updated
        if (manifest.IsFTUECampaign())
        {
            if (manifest.campaignLevel == 1)
            {
                UserHelper.instance.SetMetadataFlag("FTUELevel1Done", true, true);
                AnalyticsHelper.TrackTutorialStepEndEvent("FTUELevel1", "Complete first FTUE level", 10, false);
            }
            else if (manifest.campaignLevel == 2)
            {
                UserHelper.instance.SetMetadataFlag("FTUELevel2Done", true, true);
                AnalyticsHelper.TrackTutorialStepEndEvent("FTUELevel2", "Complete second FTUE level", 20, false);
            }
        }
        else if (manifest.campaignName == "campaign_default" && manifest.campaignLevel == 1)
        {
            UserHelper.instance.SetMetadataFlag("FTUERaid1Done", true, true);
            AnalyticsHelper.TrackTutorialStepEndEvent("FTUERaid1", "Complete first default campaign level", 70, false);
        }
    }

    /// <summary>
    /// Example: initialized true, an FTUE running and ftueAllowLevelUpDialog false gives false.
    /// Setting the allow flag, or ending the FTUE, makes it true.
    /// </summary>
    public bool CanShowLevelUpDialog()
    {
        bool canShow = initialized && (!IsAnyFTUEActive() || ftueAllowLevelUpDialog);
        _debug("Can show level up dialog? " + canShow);

        return canShow;
    }

    /// <summary>
    /// Because IsFTUEDone honours FTUESkip, this marks every flag as done, including contextual
    /// ones, so the TryTrigger methods stop starting templates.
    /// </summary>
    public void BypassStartLevelFTUES()
    {
        UserHelper.instance.SetMetadataFlag("FTUESkip", true, true);
        EndCurrentFTUE();
    }

    public bool IsAnyFTUEActive()
    {
        return m_activeFTUE != null && m_activeFTUE.enabled == true;
    }

    /// <summary>
    /// FTUESkip overrides every individual flag. The flag named by the argument is read only when
    /// skip is unset.
    /// </summary>
    public bool IsFTUEDone(string flag)
    {
        bool isDone = UserHelper.instance.GetMetadataFlag("FTUESkip");
        if (!isDone)
        {
            isDone = UserHelper.instance.GetMetadataFlag(flag);
        }

        return isDone;
    }

    /// <summary>
    /// Level 2 is the last level StartNextFTUECampaignBattle supports, so its flag marks the whole
    /// campaign as done.
    /// </summary>
    public bool IsFTUECampaignDone()
    {
        return IsFTUEDone("FTUELevel2Done");
    }

    public bool AreFTUEBattlesDone()
    {
        return IsFTUEDone("FTUERaid1Done");
    }

    public bool AreAllBasicFTUEsDone()
    {
        return IsFTUEDone("FTUECityDone");
    }

    /// <summary>
    /// Each contextual trigger starts its template only while its own Done flag is unset. StartFTUE
    /// can still refuse when templates are missing or another FTUE is running, and nothing retries.
    /// These triggers never set the Done flag themselves.
    /// </summary>
    public void TryTriggerContextualFTUERankUp()
    {
        if (!IsFTUEDone("ContextualFTUERankUpDone"))
        {
            StartFTUE("ContextualFTUERankUp");
        }
    }

    public void TryTriggerContextualFTUEDustAwarded()
    {
        if (!IsFTUEDone("ContextualFTUEDustAwardedDone"))
        {
            StartFTUE("ContextualFTUEDustAwarded");
        }
    }

    public void TryTriggerContextualFTUEPromotion() {
        if (!IsFTUEDone("ContextualFTUEPromotionDone"))
        {
            StartFTUE("ContextualFTUEPromotion");
        }
    }

    public void TryTriggerContextualFTUEBuildingCrafting() {
        if (!IsFTUEDone("ContextualFTUEBuildingCraftingDone"))
        {
            StartFTUE("ContextualFTUEBuildingCrafting");
        }
    }

    public void TryTriggerContextualFTUEGuildOwnerIntro() {
        if (!IsFTUEDone("ContextualFTUEGuildOwnerIntroDone"))
        {
            StartFTUE("ContextualFTUEGuildOwnerIntro");
        }
    }

    public void TryTriggerContextualFTUEGuildResearchIntro() {
        if (!IsFTUEDone("ContextualFTUEGuildResearchIntroDone"))
        {
            StartFTUE("ContextualFTUEGuildResearchIntro");
        }
    }

    public void TryTriggerContextualFTUEGuildResearchSelected() {
        if (!IsFTUEDone("ContextualFTUEGuildResearchSelectedDone"))
        {
            StartFTUE("ContextualFTUEGuildResearchSelected");
        }
    }

    public void TryTriggerContextualFTUEGuildBoss() {
        if (!IsFTUEDone("ContextualFTUEGuildBossDone"))
        {
            StartFTUE("ContextualFTUEGuildBoss");
        }
    }

    public void TryTriggerContextualFTUEGRTAwarded() {
        if (!IsFTUEDone("ContextualFTUEGRTAwardedDone"))
        {
            StartFTUE("ContextualFTUEGRTAwarded");
        }
    }

    void _debug(string message)
    {
    }

    void _warn(string message)
    {
        Debug.LogWarning("FTUEManager WARN: " + message);
    }
}

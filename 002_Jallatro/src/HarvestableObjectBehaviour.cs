using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Serialization;
using Jallatro.Utils;

public class HarvestableObjectBehaviour : ComponentizedObjectBehaviour, IObjectPoolable {

    public const string HARVEST_BUTTON_NAME = "HarvestButton";
    public const int HARVEST_DELAY = 5; // seconds
    public const int INDICATOR_DELAY = 30; // seconds

    public string Type = ResourceConstants.Values.Gold;
    [InitializeFromJSON]
    public int AmountPerHour;
    [InitializeFromJSON]
    public int MaxAmount;

    private HarvestIndicator m_harvestIndicator;
    private int m_lastIndicatorClickTime;
    private bool m_ObjectPoolInitialized = false;

    public int lastHarvestedTime {
        get { return Model as BuildingItemModel != null ? (Model as BuildingItemModel).lastHarvestedTime : 0; }
        set { if (Model as BuildingItemModel != null) (Model as BuildingItemModel).lastHarvestedTime = value; }
    }

    public int harvestRemainder {
        get { return Model as BuildingItemModel != null ? (Model as BuildingItemModel).harvestRemainder : 0; }
        set { if (Model as BuildingItemModel != null) (Model as BuildingItemModel).harvestRemainder = value; }
    }

    /// <summary>
    /// Remove the resource harvest indicator when this object is destroyed.
    /// </summary>
    protected void OnDestroy() {
        HideIndicator();
    }
    
    /// <summary>
    /// Remove the resource harvest indicator when disabled.
    /// </summary>
    protected void OnDisable() {
        HideIndicator();
    }

    /// <summary>
    /// Refresh geo resources whenever the game performs an updater iteration.
    /// </summary>
    protected override void UpdateOncePerSecond() {
        if (this.enabled) {
            RefreshIndicator();

            // Enable / Disable contextual components depending on if the indicator is visible.
            // Can't just use geo is selected since geo can be selected via deep linking.
            bool isIndicatorVisible = m_harvestIndicator != null;

            if (m_draggableComponent != null) {
                m_draggableComponent.enabled = !isIndicatorVisible;
            }
            if (m_selectableComponent != null) {
                m_selectableComponent.enabled = !isIndicatorVisible;
            }
        }
    }
        
    // --- Object Pool Interface -------------------------------------------------------------
    
    /// <summary>
    /// The Unity awake to run when we've been instantiated by the manager. As long as it is
    /// activated in the scene.
    /// </summary>
    private IEnumerator ObjectPoolAwake() {
        m_lastIndicatorClickTime = 0;

        // Destroy the old clicker when re-populating from the pool.
        if (m_harvestIndicator) {
            Destroy(m_harvestIndicator.gameObject);
        }

        base.RequestObjectPoolInit();
        while (!base.ObjectPoolInitComplete()) {
            yield return new WaitForSeconds(0.1f);
        }

        m_ObjectPoolInitialized = true;
    }

    /// <summary>
    /// Begin the initialization sequence.
    /// </summary>
    public void RequestObjectPoolInit() {
        // Disable Initialized state.
        m_ObjectPoolInitialized = false;

        if (gameObject.activeInHierarchy) {
            StartCoroutine(ObjectPoolAwake());
        }
    }

    /// <summary>
    /// Is this instance initialized?
    /// </summary>
    public bool ObjectPoolInitComplete() {
        return m_ObjectPoolInitialized;
    }
    
    // --- ComponentizedObjectBehaviour Overrides --------------------------------------------

    /// <summary>
    /// Is the context menu button enabled?
    /// </summary>
    /// <param name="buttonName"></param>
    /// <returns></returns>
    public override bool IsContextMenuButtonEnabled(string buttonName) {
        return HasHarvestDelayElapsed();
    }

    /// <summary>
    /// Get the harvest button's icon.
    /// </summary>
    /// <param name="buttonName"></param>
    /// <returns></returns>
    public override string GetContextMenuButtonIconName(string buttonName) {
        return GetResourceIconName();
    }

    /// <summary>
    /// The on click event of the harvest button.
    /// </summary>
    /// <param name="buttonName"></param>
    public override void OnContextMenuButtonClick(string buttonName) {
        Harvest();
    }
    
    // --- Public Methods --------------------------------------------------------------------

    /// <summary>
    /// Can the user harvest?
    /// </summary>
    /// <returns></returns>
    public bool IsHarvestEnabled() {
        bool enabled = false;
        bool designMode = GameHelper.IsDesignMode();
        bool battlePrepMode = GameHelper.GetGameManagerComponent<AssaultSceneController>() != null;

        if (this.enabled && !battlePrepMode && !designMode) {
            if (m_constructableComponent == null || !m_constructableComponent.IsPreview) {
                if (HasHarvestDelayElapsed()) {
                    if (m_constructableComponent == null || m_constructableComponent.IsComplete()) {
                        if (m_upgradableComponent == null || m_upgradableComponent.IsComplete()) {
                            enabled = true;
                        }
                    }
                }
            }
        }

        return enabled;
    }

    /// <summary>
    /// Harvest the resource.
    /// </summary>
    /// <returns></returns>
    public int Harvest() {
        int harvestedAmount = 0;

        if (IsHarvestEnabled()) {
            // Immediately attempt a click if the button was clicked on.
            if (m_harvestIndicator != null) {
                int harvestAmount = GetHarvestAmount();

                if (harvestAmount > 0) {
                    harvestedAmount = harvestAmount;
                }

                StartCoroutine(StartHarvestSequence(harvestAmount));
            }
        }
        
        return harvestedAmount;
    }

    /// <summary>
    /// Start the harvest sequence.
    /// </summary>
    /// <param name="harvestAmount"></param>
    /// <returns></returns>
    IEnumerator StartHarvestSequence(int harvestAmount) {
        if (m_harvestIndicator != null) {
            int potentialAmount = GetPotentialAmount();

            // Register harvesting the resource with the harvest manager's transcation queue.
            if (harvestAmount > 0) {
                harvestRemainder = potentialAmount - harvestAmount;
                lastHarvestedTime = TimeHelper.instance.serverTime;

                ResourceHelper.instance.AddAmount(Type, harvestAmount, false, true);
                AchievementManager.instance.IncrementEconomyAchievement(AchievementManager.ECONOMY_ACHIEVEMENT_TYPE.Harvested, Type, harvestAmount);
                AchievementManager.instance.IncrementEconomyAchievement(AchievementManager.ECONOMY_ACHIEVEMENT_TYPE.Earned, Type, harvestAmount);

                // Tell the backend server that you've clicked the resource producer and gained loot!
                ItemTransaction harvestTransaction = new ItemTransaction(TransactionConstants.Types.Harvest, Model);
                harvestTransaction.gateLatestContent = true;
                harvestTransaction.forceRestartOnUpdate = true;                
				HarvestManager.instance.AddTransaction(harvestTransaction);

                yield return new WaitForEndOfFrame();
                AnalyticsHelper.TrackEconomyEvent(GoogleAnalyticsConstants.EventActionValues.Harvest + " " + GoogleAnalyticsConstants.LabelValues.Resource,
                    GoogleAnalyticsConstants.CategoryValues.City, "+" + harvestAmount + " " + Type, Type, harvestAmount, false);
            }

            // Remove the indicator.
            if (harvestAmount > 0) {
                m_harvestIndicator.Collect(harvestAmount);
                yield return new WaitForEndOfFrame();

                UltraSoundManager.instance.PlayClip("Harvest" + Type.ToString());
                m_lastIndicatorClickTime = TimeHelper.instance.serverTime;
            } else if (potentialAmount > 0) {
                m_harvestIndicator.ShowFull();
                yield return new WaitForEndOfFrame();

                UltraSoundManager.instance.PlayClip(AudioClipName.HarvestStorageFull);
                m_lastIndicatorClickTime = TimeHelper.instance.serverTime - (HarvestableObjectBehaviour.INDICATOR_DELAY - 1);
            }

            // Hide the visual components.
            HideIndicator();

            // Play the playmaker global event for UI feedback.
            PlayMakerUtil.SendGlobalEvent(BroadcastMessages.RESOURCE_HARVEST);
        }
    }

    /// <summary>
    /// How much time has elapsed since the last harvest.
    /// </summary>
    /// <returns></returns>
    public int GetTimeElapsedSinceLastHarvest() {
        return TimeHelper.instance.GetTimeElapsedSinceEvent(this.lastHarvestedTime);
    }

    /// <summary>
    /// Get the potential loot amount based on the current amount per clck of the resource producer and the time elapsed.
    /// </summary>
    /// <returns></returns>
    public int GetPotentialAmount() {
        int amt = harvestRemainder;

        if (amt < MaxAmount) {
            float hrsElapsed = GetTimeElapsedSinceLastHarvest() / 3600f;
            int amountPerSec = Mathf.FloorToInt(hrsElapsed * this.AmountPerHour);

            string stripLevelItemName = BuildingItemUtil.StripItemLevel(this.Model.name);
            string bonusMappingKey = "HarvestAmountPerHour" + stripLevelItemName;
            int improvedAmount = (int)BonusHelper.instance.ApplyActiveBonus(bonusMappingKey, amountPerSec);

            amt += improvedAmount;
            amt = Mathf.Min(amt, MaxAmount);
        }

        return amt;
    }

    /// <summary>
    /// Get the appropriate harvest amount based on the potential amount, resource capacity, and the storage space.
    /// </summary>
    /// <returns></returns>
    public int GetHarvestAmount() {
        int harvestAmount = 0;

        if (HasHarvestDelayElapsed()) {
            int potentialAmount = GetPotentialAmount();

            if (potentialAmount > 0) {
                int space = ResourceHelper.instance.GetSpaceAvailable(Type);
                harvestAmount = Mathf.Min(potentialAmount, space);
            }
        }

        return harvestAmount;
    }

    /// <summary>
    /// Has the harvest delay elapsed?
    /// </summary>
    /// <returns></returns>
    public bool HasHarvestDelayElapsed() {
        return GetTimeElapsedSinceLastHarvest() > HarvestableObjectBehaviour.HARVEST_DELAY;	
    }

    /// <summary>
    /// Has the indicator delay elapsed?
    /// </summary>
    /// <returns></returns>
    public bool HasIndicatorDelayElapsed() {
        return TimeHelper.instance.GetTimeElapsedSinceEvent(m_lastIndicatorClickTime) > HarvestableObjectBehaviour.INDICATOR_DELAY;
    }

    /// <summary>
    /// Attempt to add the harvest indicator clicker if the amount is greater than 0. Remove it otherwise.
    /// </summary>
    public void RefreshIndicator() {
        if (this.enabled && !this.IsSelected && IsHarvestEnabled() && HasIndicatorDelayElapsed() && GetPotentialAmount() > 0) {
            // If there isn't currently an clicker for this resource producer.
            if (m_harvestIndicator == null) {
                GameObject clickerObj = GameObjectUtil.InstantiateGameObject("Loot/HarvestIndicator");
                if (clickerObj) {
                    m_harvestIndicator = GameObjectUtil.GetComponent<HarvestIndicator>(clickerObj, false);
                    if (m_harvestIndicator) {                       
                        m_harvestIndicator.Populate(this);
                    } 
                }
            }
        } else {
            // Remove the indicator when the amount is 0 or within the indicator delay.
            HideIndicator();
        }
    }

    // --- Convenience Methods ---------------------------------------------------------------

    /// <summary>
    /// Hide (Destroy) the harvest indicator if it exists.
    /// </summary>
    private void HideIndicator() {
        if (m_harvestIndicator) {
            Destroy(m_harvestIndicator.gameObject);
        }
    }

    /// <summary>
    /// Get the harvest button's icon sprite name for the geo's resource type.
    /// </summary>
    /// <returns></returns>
    public string GetResourceIconName() {
        return "Collect" + SpriteHelper.instance.GetResourceIconSpriteName(Type);
    }
}

/*
 * Runs the timed construction of a placed building and swaps it for its finished item. Pooled init
 * waits for the base class's own pooled init, sets up the progress bar and derives the finished
 * item name from the current level. It then shows the construction prefab if the build is still
 * under way. Construction is tracked as a start time on the BuildingItemModel plus Period. The
 * once-per-second tick updates the bar and calls OnConstructionComplete when time runs out.
 * Placement, premium pay-to-complete and the tick all lead into that same completion step, which
 * runs at most once per object.
 */
using Jallatro.Constants;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Serialization;
using Jallatro.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ConstructableObjectBehaviour : ProgressableObjectBehaviour, IObjectPoolable
{
    #region Data

    public delegate void PayToCompleteDelegate();

    ////////////////////////////////////////////
    // Construction State Prefab Paths
    public const string CANCEL_BUTTON_NAME = "CancelButton";
    public const string COMPLETE_BUTTON_NAME = "CompleteButton";

    public const string PATH_CONSTRUCTION_PREFAB_1x1 = "Buildings/construction_1x1";
    public const string PATH_CONSTRUCTION_PREFAB_2x2 = "Buildings/construction_2x2";
    public const string PATH_CONSTRUCTION_PREFAB_KEEP = "Buildings/construction_keep";
    ////////////////////////////////////////////
    // Variable data
    [InitializeFromJSON]
    public int Period;		// Duration
    /// <summary>
    /// Name of the item created on completion. When it is null or empty, pooled init fills it with
    /// the name for the next level of the current building.
    /// </summary>
    [InitializeFromJSON]
    public string FinishedName = null;
    [InitializeFromJSON]
    public int XPReward = 0;	// Total XP this item gives upon completion

    /// <summary>
    /// True while the object is an unplaced preview. While it is set, the tick keeps the progress
    /// bar hidden; AcceptPlacement clears it.
    /// </summary>
    public bool IsPreview = false;
    /// <summary>
    /// Set by the first OnConstructionComplete so that later calls do nothing; it also makes
    /// WasInProgress false.
    /// </summary>
    protected bool m_hasOnCompleteExecuted = false;

    // Callback to speed up flow when using premium to complete construction
    protected PayToCompleteDelegate m_payToCompleteCallback = null;

    // Fetched data
    protected GameObject m_constructionState;
    /// <summary>
    /// This class's own pooled-init flag, separate from the base's initialized flag. It is set only
    /// after the whole coroutine below finishes.
    /// </summary>
    private bool m_ObjectPoolInitialized = false;

    /// <summary>
    /// Static slot for the preview object; AcceptPlacement clears it.
    /// </summary>
    public static ConstructableObjectBehaviour CurrentPreviewObject = null;
    #endregion

    #region Getters/Setters

    /// <summary>
    /// Stored on the model, so only BuildingItemModel items keep a start time. For any other model
    /// the getter returns 0 and the setter is ignored, which leaves WasInProgress false.
    /// </summary>
    public int StartTime
    {
        get
        {
            return Model is BuildingItemModel ? ((Model as BuildingItemModel).startTime) : 0;
        }
        set
        {
            if (Model is BuildingItemModel)
            {
                (Model as BuildingItemModel).startTime = value;
            }
        }
    }

    #endregion
        
    #region IObjectPool

    IEnumerator ObjectPoolAwake() // Called on Start - Should only Initialize the necessary members of this class
    {
        m_payToCompleteCallback = null;
        m_hasOnCompleteExecuted = false;
        IsPreview = false;
        // Removes any leftover construction prefab and reactivates the children that
        // ShowConstructionState may have hidden. A reused pooled object therefore starts from its
        // plain building look.
        HideConstructionState();
		GameObjectUtil.SetChildrenActive(gameObject, true);
        
        // Show the construction state once awake until we've checked on its State to see if we should show the construction state
        base.RequestObjectPoolInit();
        // Polls every 0.1 s until the base has cached the sibling components and the model, both
        // of which the code below reads.
        while(!base.ObjectPoolInitComplete())
        {
            yield return new WaitForSeconds(0.1f);
        }

        progressBarHidden = true;
		// The bar's range is the construction length in seconds; the tick feeds elapsed seconds
		// into it.
		maxProgressBarValue = Period;
		progressBarIconSprite = SpriteHelper.instance.GetButtonIcon("BuildIcon");

        if (FinishedName == null || FinishedName == string.Empty)
        {
			BuildingItemModel buildingModel = m_model as BuildingItemModel;
			if (buildingModel != null)
            {            
				string buildingName = BuildingItemUtil.StripItemLevel(buildingModel.name);
				int buildingLevel = 1;
				// Stripping the level changes the name only when the name carries a level.
				// Otherwise the building counts as level 1, so its finished name is the name for
				// level 2.
				if (buildingName != buildingModel.name)
				{
					buildingLevel = BuildingItemUtil.GetItemLevelFromName(buildingModel.name);
                }

				int nextLevel = buildingLevel + 1;
				FinishedName = BuildingItemUtil.GetItemNameForLevel(buildingName, nextLevel);
            }
        }

        // The construction prefab is shown only while time remains. A build whose timer ran out is
        // completed by the first tick instead.
        if (enabled && IsInProgress())
            ShowConstructionState();

        m_ObjectPoolInitialized = true;
    }

    public void RequestObjectPoolInit()
    {
        // Cleared before starting, so callers polling ObjectPoolInitComplete wait for this run
        // rather than a previous one.
        m_ObjectPoolInitialized = false;
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ObjectPoolAwake());
        }
    }

    public bool ObjectPoolInitComplete()
    {
        return m_ObjectPoolInitialized;
    }

    #endregion
		
    #region Update

    // called once by the ComponentizedObjectBehaviour Update function
    protected override void UpdateOncePerSecond()
    {
        if (enabled)
        {
			if (IsPreview)
            {
				// Do not show UI if this gameobject is in preview mode
				progressBarHidden = true;
			}
			else if (WasInProgress())
            {
				// This branch covers builds that have started but not completed; builds with a
				// start time of 0 are skipped. While time remains the bar shows elapsed seconds.
				// Once none remains, the build finishes and sends the completion transaction.
				if (IsInProgress())
                {
					currentProgressBarValue = GetTimeElapsedSinceStartTime();
					progressBarHidden = false;
                }
                else
                {
					progressBarHidden = true;
					OnConstructionComplete(true);
                }
            }
        }
    }

	// implements ProgressableObjectBehaviour
	public override string GetProgressBarText(ProgressBarBehaviour progressBar)
	{
		string progressText = string.Empty;
		int timeRemaining = GetTimeRemainingUntilCompletion();
		// Once remaining time reaches zero the bar shows no text. That same zero makes
		// IsInProgress false, which the tick turns into completion.
		if (timeRemaining > 0)
		{
			progressText = TimeUtil.FormatTimeRemaining(timeRemaining, int.MinValue, true);
		}
		return progressText;
	}

	public override bool IsContextMenuButtonEnabled(string buttonName)
	{
		return true;
	}

	public override string GetContextMenuButtonIconName(string buttonName)
	{
		string iconName = string.Empty;
		// The two known buttons map to fixed icon names; any other button name gets an empty
		// string.
		switch (buttonName)
		{
			case CANCEL_BUTTON_NAME:
			{
				iconName = "CancelConstructionIcon";
				break;
			}
			case COMPLETE_BUTTON_NAME:
			{
				iconName = "CompleteNowIcon";
				break;
			}
		}
		return iconName;
	}

	public override void OnContextMenuButtonClick(string buttonName)
	{
		// Cancel removes and destroys the building at once. Complete opens the premium
		// confirmation dialog using the default arguments, outside the upgrade flow.
		switch(buttonName)
		{
			case CANCEL_BUTTON_NAME:
			{
				CancelConstruction();
				break;
			}
			case COMPLETE_BUTTON_NAME:
			{
				PayToCompleteConstruction();
				break;
			}
		}
	}

	#endregion
		
	#region Misc API for Helpers

	// In seconds
	public int GetTimeElapsedSinceStartTime()
	{
		return TimeHelper.instance.GetTimeElapsedSinceEvent(StartTime);
	}

	public int GetTimeRemainingUntilCompletion()
	{
		return TimeHelper.instance.GetTimeRemainingUntilEvent(GetCompletionTime());
	}

	public int GetCompletionTime()
	{
		// Example: a StartTime of 1000 and a Period of 300 give a completion time of 1300.
		return StartTime + Period;
	}
		
	public bool IsInProgress()
	{
		// After the timer has run out but before completion has executed, this returns false while
		// WasInProgress still returns true. That is exactly the state the tick completes.
		return WasInProgress() ? (GetTimeRemainingUntilCompletion() > 0) : false;
	}

	public bool WasInProgress()
	{
		// A start time of 0 means the build was never started or has already completed, since
		// OnConstructionComplete resets it to 0.
		return !m_hasOnCompleteExecuted && StartTime > 0 && Period > 0;
	}

	public bool IsComplete()
	{
		// Also true for buildings that never started, because it is simply the negation of
		// IsInProgress.
		return !IsInProgress();
	}

    public void CancelPlacement()
    {
        // The grid entry is removed before the object is destroyed. The model isn't touched here,
        // because AcceptPlacement is where it gets added to the user's items.
        if (GridSystemManager.instance)
        {
            GridSystemManager.instance.RemoveItemFromGrid(gameObject);
            GridSystemManager.instance.HideOverlay();
        }
        DestroyImmediate(gameObject);

        // If the main camera has a RotatingCameraZoom, it is asked to restore its stored zoom
        // percentage.
        Camera mainCamera = CameraUtil.GetMainCamera();
        if (mainCamera != null)
        {
            RotatingCameraZoom cameraControl = mainCamera.GetComponent<RotatingCameraZoom>();
            if (cameraControl != null)
            {
                cameraControl.RestoreZoomPercentage();
            }
        }
    }

    public void AcceptPlacement()
    {
        IsPreview = false;
        CurrentPreviewObject = null;

        // The model takes the GameObject's name. Grid coordinates come from the footprint origin
        // only when both a grid manager and a footprint exist.
        Model.name = gameObject.name;
        if (GridSystemManager.instance)
        {
            GridFootprint footprint = GameObjectUtil.GetComponent<GridFootprint>(gameObject);
            if (footprint != null)
            {
                Model.isInWorld = true;
                Model.coords = GridUtil.GetFootprintOrigin(gameObject, footprint.FootprintSize);
            }
        }
        UserManager.instance.items.Add(Model);

        // A Period of zero or less skips the timer and completes at once. No completion
        // transaction is sent, since sendTransaction defaults to false.
        if (Period > 0)
        {
            StartConstruction();
        }
        else
        {
            OnConstructionComplete();
        }
    }

    protected void ShowConstructionState()
    {
        GridFootprint footprint = GameObjectUtil.GetComponent<GridFootprint>(gameObject);
        if (footprint)
        {
            string prefabName = string.Empty;
            // A keep gets the keep prefab whatever its footprint. Other buildings need a footprint
            // size of 1 or 2; any other size leaves the name empty, so nothing is shown.
            bool isKeep = BuildingItemUtil.IsKeep(m_model);
            if (isKeep)
            {
                prefabName = PATH_CONSTRUCTION_PREFAB_KEEP;
            }
            else
            {
                switch (footprint.FootprintSize)
                {
                    case 1:
                        prefabName = PATH_CONSTRUCTION_PREFAB_1x1;
                        break;
                    case 2:
                        prefabName = PATH_CONSTRUCTION_PREFAB_2x2;
                        break;
                }
            }

            if (!string.IsNullOrEmpty(prefabName))
            {
                m_constructionState = UltraAssetManager.Instantiate(prefabName);
                if (m_constructionState)
                {
                    // Found before the children are deactivated, because GetComponentInChildren
                    // skips inactive objects by default. It is then reactivated so the billboard
                    // stays visible over the hidden building.
                    BuildingGridBillboard buildingGrid = GetComponentInChildren<BuildingGridBillboard>();
                    if (!isKeep)
                    {
	                    GameObjectUtil.SetChildrenActive(gameObject, false);
                	}
                    if(buildingGrid != null)
                    {
						buildingGrid.gameObject.SetActive(true);
                    }
                    // Parented after the children are hidden, so the construction prefab isn't
                    // switched off along with them. Passing false keeps its local transform
                    // values.
                    m_constructionState.transform.SetParent(transform, false);
                }
                else
                {
                    Debug.LogWarning("Failed to instantiate construction state.");
                }
            }
        }
    }

    protected void HideConstructionState()
    {
        // Unity's null check skips the call when there is no construction prefab or it was already
        // destroyed.
        if (m_constructionState)
        {
            Destroy(m_constructionState);
        }
    }

    protected void StartConstruction()
    {
        // Set our start time
        StartTime = TimeHelper.instance.serverTime;

        // Harvest timing is stamped with the future completion time rather than the current time.
        if (m_harvestableComponent)
        {
            m_harvestableComponent.lastHarvestedTime = GetCompletionTime();
        }

        if (IsSelected)
        {
            m_selectableComponent.Deselect();
        }
        ShowConstructionState();

        UltraSoundManager.instance.PlayClip(AudioClipName.BuildingConstructionStart);
    }

    protected void CancelConstruction()
    {
        // The grid entry and the user's item are removed, then the object is destroyed, then the
        // cancellation transaction is queued. Model still returns the stored field after
        // DestroyImmediate, so the transaction carries the cancelled model.
        GridSystemManager.instance.RemoveItemFromGrid(gameObject);
        MonoBehaviourSingleton<UserManager>.instance.items.Remove(Model);

        // destroy it
        DestroyImmediate(gameObject);

        MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(new ItemTransaction("CancelConstruction", Model));
    }

    public void PayToCompleteConstruction(bool fromUpgradeFlow = false, PayToCompleteDelegate payToCompleteCallback = null, UpgradableObjectBehaviour newBuildingUpgradeComponent = null)
    {
        Dictionary<string, int> cost = GetCompletionCost();
        // Only a positive premium cost opens the dialog. A zero cost logs an error and leaves the
        // stored callback untouched.
        if (cost["Premium"] > 0)
        {
            // Kept here and run by OnConstructionComplete only after a successful purchase. A
            // cancel or a failed purchase clears it.
            m_payToCompleteCallback = payToCompleteCallback;

            UpgradableObjectBehaviour upgradeInProgress = Jallatro.Helpers.UpgradeHelper.instance.upgradeInProgress;
            // Falls back to a plain label when no upgrade is in progress. Outside the upgrade
            // flow, this same name fills the building slot of the message.
            string previousBuildingName = "building";
            if (upgradeInProgress != null)
            {
                previousBuildingName = Jallatro.Helpers.LocalizationHelper.Instance.GetItemName(upgradeInProgress.gameObject.name); 
            }

            string title;            
            string message;
            if (fromUpgradeFlow)
            {
                string buildingName = "new building";
                if (newBuildingUpgradeComponent != null)
                {
                    buildingName = Jallatro.Helpers.LocalizationHelper.Instance.GetItemName(newBuildingUpgradeComponent.gameObject.name);
                }

                title = Jallatro.Helpers.LocalizationHelper.Instance.GetText("Finish_Previous_Construction_Title");
                message = Jallatro.Helpers.LocalizationHelper.Instance.
                    GetText("Finish_Previous_Construction", 
                        new Dictionary<string, string>() { {"amount", cost["Premium"].ToString()}, {"previousBuilding", previousBuildingName}, { "building", buildingName } });
            }
            else
            {
                title = Jallatro.Helpers.LocalizationHelper.Instance.GetText("Finish_Construction_Title");
                message = Jallatro.Helpers.LocalizationHelper.Instance.
                    GetText("Finish_Construction", 
                        new Dictionary<string, string>() { { "amount", cost["Premium"].ToString() }, { "building", previousBuildingName } });
            }

            // Open dialogs are cleared first, so the confirmation is the only dialog on the stack.
            DialogManager.instance.ClearDialogStack();

            PurchaseConfirmDialog dialog = DialogManager.instance.StackDialog<PurchaseConfirmDialog>();
            dialog.purchaseCost = cost["Premium"];
            dialog.purchaseMessageString = message;
            dialog.SetTitleText(title);
            dialog.onAccept = OnPayToCompleteAccept;
            dialog.onCancel = OnPayToCompleteCancel;
        }
        else
        {
            Debug.LogError("PayToCompleteConstruction should be using premium currency");
        }
    }

    protected Dictionary<string, int> GetCompletionCost()
    {
        // Get cost from config
        int timeRemaining = GetTimeRemainingUntilCompletion();
        // The premium price is interpolated from the seconds still remaining using the
        // finishConstruction config. It is returned under the single Premium key that every caller
        // here reads.
        TimeCostInterpolationConfig config = InterpolationHelper.instance.GetTimeCostConfig("finishConstruction");
        int cost = InterpolationHelper.instance.GetInterpolatedCost(timeRemaining, config);

        Dictionary<string, int> costDictionary = new Dictionary<string, int>();
        costDictionary["Premium"] = cost;
        return costDictionary;
    }

    private void OnPayToCompleteAccept()
    {
        // The cost is recomputed at accept time, so it follows the remaining time when the player
        // confirms rather than when the dialog opened. The same dictionary then goes to
        // PayToComplete for the transaction metadata.
        Dictionary<string, int> cost = GetCompletionCost();
        AnalyticsHelper.TrackEconomyEventStart("Speed Up Building", "Speed Up Dialog", "+1 " + FinishedName);
        PurchaseHelper.Purchase(
            cost,
            () =>
            {
                PayToComplete(cost);
                return;
            },
            () =>
            {
                OnPayToCompleteCancel();
                return;
            }
        );
    }

    private void OnPayToCompleteCancel()
    {
        m_payToCompleteCallback = null;
    }

    protected void PayToComplete(Dictionary<string, int> cost)
    {
        // Handle quest driven harvest updates
        if (m_harvestableComponent != null)
        {
            // OnConstructionComplete stamps this again when it runs. This stamp still applies if
            // completion had already executed and that call returns early.
            m_harvestableComponent.lastHarvestedTime = TimeHelper.instance.serverTime;
        }
        OnConstructionComplete(true, true, cost);
    }

    protected virtual void OnConstructionComplete(bool sendTransaction = false, bool isPayToComplete = false, Dictionary<string, int> cost = null)
    {
        // The flag is set first, so any later call from the tick, a purchase or a placement is
        // ignored.
        if (!m_hasOnCompleteExecuted)
        {
            m_hasOnCompleteExecuted = true;

            // Disable outlining
            if (IsSelected)
            {
                m_selectableComponent.Deselect();
            }

            GameObject replacementObject = null;
            // A differing finished name replaces this object with a new item built from the
            // renamed model, at the same parent, local position and rotation. A matching name
            // keeps this object and just restores its normal look.
            if (Model.name != FinishedName)
            {
                // Set new model name
                Model.name = FinishedName;

                // Create the new item
                replacementObject = ItemUtil.InstantiateItem(Model);
                if (replacementObject)
                {
                    replacementObject.transform.parent = gameObject.transform.parent;
                    replacementObject.transform.localPosition = gameObject.transform.localPosition;
                    replacementObject.transform.localRotation = gameObject.transform.localRotation;

                    // set it to ourself so we can remove from grid
                    if (GridSystemManager.instance)
                    {
                        GridSystemManager.instance.ReplaceItemInGrid(gameObject, replacementObject);
                    }

                    // Remove this building now so it no longer appears onscreen.
                    gameObject.SetActive(false);
                    // Deactivated and disabled before Destroy, which only takes effect at the end
                    // of the frame, so the object neither renders nor ticks in between.
                    enabled = false;
                    Destroy(gameObject);
                }
                else
                {
                    // On failure the model keeps the new name and this object stays in place.
                    // replacementObject is left null, so the storage check below is skipped.
                    Debug.LogWarning("Unable to instantiate finished item " + FinishedName);
                }
            }
            else
            {
                replacementObject = gameObject;
                HideConstructionState();
                GameObjectUtil.SetChildrenActive(gameObject, true);
            }
            			
            // Maximum resource amounts are refreshed only when the resulting object has a storage
            // component.
            StorageObjectBehaviour storageObject = replacementObject != null ? replacementObject.GetComponent<StorageObjectBehaviour>() : null;
            if (storageObject != null)
            {
                ResourceHelper.instance.RefreshMaxAmounts();
            }

            // Start Harvest Timer, Unset start time
            StartTime = 0;
            if (m_harvestableComponent != null)
            {
                m_harvestableComponent.lastHarvestedTime = TimeHelper.instance.serverTime;
                m_harvestableComponent.harvestRemainder = 0;
            }

            if (isPayToComplete)
            {
                Jallatro.Helpers.ObjectiveHelper.instance.IncrementTriggerObjectives("SpeedUpBuildings", 1);
            }

            string buildingName = BuildingItemUtil.StripItemLevel(Model.name);
            // The level read from the finished name feeds the per-building max-level achievement.
            int buildingLevel = BuildingItemUtil.GetItemLevelFromName(Model.name);

            // Update Achievements
            MonoBehaviourSingleton<AchievementManager>.instance.SetMaxUserAchievement("MaxLevel_" + buildingName, buildingLevel);

            // Players will gain XP on post success
            if (XPReward > 0)
            {
                UserHelper.instance.GrantXPWithBonus(XPReward);
            }

            if (sendTransaction)
            {
                Dictionary<string, object> metadata = new Dictionary<string, object>();
                // Metadata gets entries only for a paid completion that has a cost; a timed
                // completion sends an empty dictionary.
                if (isPayToComplete && cost != null)
                {
                    metadata.Add("isPayToComplete", isPayToComplete);
                    metadata.Add("costToComplete", cost["Premium"]);
                }

                ItemTransaction transaction = new ItemTransaction("OnConstructionComplete", Model, metadata)
                {
                    gateLatestContent = true,
                    forceRestartOnUpdate = true,
                    metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess
                };
                MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(transaction);
            }
            
            // Only the paid path runs the stored callback, and it is cleared after one call.
            if (isPayToComplete && m_payToCompleteCallback != null)
            {
                m_payToCompleteCallback();
                m_payToCompleteCallback = null;
            }

            // The sound, global event and HUD and upgrade-widget refreshes run on every completion
            // path, including a failed replacement.
            UltraSoundManager.instance.PlayClip(AudioClipName.BuildingConstructionComplete);
            PlayMakerUtil.SendGlobalEvent("BUILDING_COMPLETE");
			HUDManager.instance.RefreshResources();

			UpgradeHelper.instance.StartRefreshUpgradeWidgetsCoroutine();
        }
    }

    #endregion
}

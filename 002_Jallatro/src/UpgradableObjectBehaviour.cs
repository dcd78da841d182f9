/*
 * Adds upgrading to a constructable building. Resource costs are loaded from JSON. On pooled reuse
 * an init coroutine runs, and it must finish before CanUpgrade can pass. CanUpgrade decides
 * whether RefreshUpgradeWidget shows the floating upgrade widget. StartUgrade and CancelUpgrade
 * change the construction state, queue an ItemTransaction and ask UpgradeHelper to refresh all
 * upgrade widgets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Data;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Serialization;
using Jallatro.Utils;

public class UpgradableObjectBehaviour : ConstructableObjectBehaviour, IObjectPoolable
{
	#region class ConstantMembers

	public const string UPGRADE_BUTTON_NAME = "UpgradeButton";
	public const string LEVEL_UP_BUTTON_NAME = "LevelUpButton";
	public const string LEVEL_DOWN_BUTTON_NAME = "LevelDownButton";

	#endregion
	#region class members

	[InitializeFromJSON]
	public int RequiredUserLevel = 0;

	protected Dictionary<string, int> m_resourceCosts = new Dictionary<string, int>();
	public Dictionary<string, int> ResourceCosts { get { return m_resourceCosts; } }

	private AttachableUpgradeWidget m_upgradeWidget = null;

	#endregion

	#region overrides

	public override void InitializeCollectionFromJSON (string key, IEnumerable value) {
		if (key.Equals("ResourceCosts")) {
			DictionaryTypeConverter<string, int> converter = new DictionaryTypeConverter<string, int>();
			if (null != converter) {
				// A failed cast leaves null, which CanUpgrade treats as not upgradable.
				m_resourceCosts = converter.ConvertFrom(value) as Dictionary<string, int>;
			}
		}
	}

	public override bool IsContextMenuButtonEnabled(string buttonName) {
		return true;
	}

	public override string GetContextMenuButtonIconName (string buttonName) {
		string iconName = string.Empty;
		switch (buttonName) {
			case UPGRADE_BUTTON_NAME:
			case LEVEL_UP_BUTTON_NAME:
			case LEVEL_DOWN_BUTTON_NAME:
				iconName = "UpgradeIcon";
				break;
			default:
				iconName = base.GetContextMenuButtonIconName(buttonName);
				break;
		}
		return iconName;
	}

	/// <summary>
	/// Only the level buttons get text; every other name, the upgrade button included, gets an
	/// empty string without consulting the base class.
	/// </summary>
	public override string GetContextMenuButtonText (string buttonName) {
		string text = string.Empty;
		switch (buttonName) {
		case LEVEL_UP_BUTTON_NAME:
			text = "LEVEL UP";
			break;
		case LEVEL_DOWN_BUTTON_NAME:
			text = "LEVEL DOWN";
			break;
		}
		return text;
	}

	public override void OnContextMenuButtonClick (string buttonName)
	{
		switch (buttonName) {
			// CANCEL_BUTTON_NAME comes from the base class; here it cancels an upgrade in
			// progress.
			case CANCEL_BUTTON_NAME:
				CancelUpgrade();
				break;
			case UPGRADE_BUTTON_NAME:
				BuildingInfoDialog infoDialog = DialogManager.instance.DisplayDialog<BuildingInfoDialog>();
				if(infoDialog) {
					infoDialog.Populate(this.gameObject, true);
				}
				break;
			case LEVEL_UP_BUTTON_NAME:
				InstantUpgrade(true);
				break;
			case LEVEL_DOWN_BUTTON_NAME:
				InstantUpgrade(false);
				break;
			default:
				base.OnContextMenuButtonClick(buttonName);
				break;
		}
	}

	#endregion

	#region IPoolInterface
	private bool m_ObjectPoolInitialized = false;
	
	IEnumerator ObjectPoolAwake () {
		// Destroys any widget left from an earlier pooled use before base initialization runs
		// again.
		if (m_upgradeWidget) {
			GameObject.Destroy(m_upgradeWidget.gameObject);
		}

		base.RequestObjectPoolInit ();
		// Polls every 0.1 seconds until the base class reports that its own pool init is done.
		while (!base.ObjectPoolInitComplete ()) {
			yield return new WaitForSeconds (0.1f);
		}

		progressBarIconSprite = SpriteHelper.instance.GetButtonIcon("UpgradeIcon");

		// we are fully populated
		m_ObjectPoolInitialized = true;
	}
	
	public void RequestObjectPoolInit () {
		// Cleared first so that CanUpgrade refuses while init runs. On an inactive object no
		// coroutine starts, and the flag stays false until the next request.
		m_ObjectPoolInitialized = false;

		if (gameObject.activeInHierarchy) {
			StartCoroutine(ObjectPoolAwake());
		}
	}
	
	public bool ObjectPoolInitComplete() {
		return m_ObjectPoolInitialized;
	}
	#endregion

    #region member methods

    #region upgradable methods
    public bool IsUpgradable() {
        return true;
    }

    public bool CanUpgrade() {
        // Any failing check returns false. A non-null upgradeInProgress on UpgradeHelper blocks
        // every object, so only one upgrade can be in progress at a time.
        if (!m_ObjectPoolInitialized || !MonoBehaviourSingleton<UserManager>.instance.initialized)
			return false;

		if(null != UpgradeHelper.instance.upgradeInProgress)
			return false;

        if(IsPreview || !IsUpgradable() || IsInProgress())
        {
            return false;
        }

        if(RequiredUserLevel > 0 && UserHelper.instance.GetLevel() < RequiredUserLevel)
        {
            return false;
        }

		if (null == m_resourceCosts || m_resourceCosts.Count == 0 || !ResourceHelper.instance.HasAmounts(ResourceCosts))
        {
            return false;
        }

        // Non-keep buildings must stay below the keep level: with the keep at 3, a building whose
        // name gives level 3 fails and one at level 2 passes.
        if (!BuildingItemUtil.IsKeep(Model) && BuildingItemUtil.GetItemLevelFromName(Model.name) >= ItemHelper.instance.GetKeepLevel(null))
        {
            return false;
        }
        
        return true;
    }

    public void StartUgrade() {
        // Does no CanUpgrade check of its own, so callers must check first; the transaction uses
        // BeforeSuccess metadata validation.
        StartConstruction();
        ObjectiveHelper.instance.IncrementTriggerObjectives("StartUpgradeBuildings", 1);
        Transaction transaction = new ItemTransaction("StartUpgrade", Model, null, null);
        transaction.metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess;
        MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(transaction);
        PlayMakerUtil.SendGlobalEvent("BUILDING_UPGRADE", null);

        UpgradeHelper.instance.StartRefreshUpgradeWidgetsCoroutine();
    }

    protected void CancelUpgrade() {
        // Setting StartTime to zero ends the in-progress state, and the harvest timer restarts
        // from the current server time.
        StartTime = 0;
        if(m_harvestableComponent) {
            m_harvestableComponent.lastHarvestedTime = TimeHelper.instance.serverTime;
        }
        if(IsSelected) {
            m_selectableComponent.Deselect();
        }

        // Restores the normal look: construction visuals hidden, children reactivated and progress
        // bar hidden.
        HideConstructionState();
        GameObjectUtil.SetChildrenActive(gameObject, true);
        progressBarHidden = true;

        MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(new ItemTransaction("CancelUpgrade", Model, null, null));

        UpgradeHelper.instance.StartRefreshUpgradeWidgetsCoroutine();
    }

  
    public void RefreshUpgradeWidget() {
        bool shouldDetachWidget = false;
        UserCitySceneController ucsc = GameHelper.GetSceneController() as UserCitySceneController;
        // The widget appears only in the user city outside design mode, after all basic FTUEs, and
        // when CanUpgrade passes; any other case detaches it.
        if (ucsc != null && !ucsc.isDesignMode && MonoBehaviourSingleton<FTUEManager>.instance.AreAllBasicFTUEsDone() && CanUpgrade()) {
                // Created once and kept; later passes reuse the existing reference instead of
                // instantiating again.
                if (null == m_upgradeWidget) {
                    GameObject go = GameObjectUtil.InstantiateGameObject ("gui/widgets/AttachableUpgradeWidget");
                    if (null != go) {
                        m_upgradeWidget = go.GetComponent<AttachableUpgradeWidget> ();
                        if (null != m_upgradeWidget) {
                            m_upgradeWidget.upgradableObject = this;
                            m_upgradeWidget.Attach (this.gameObject);
                        }
                    }
                }
        } else {
            shouldDetachWidget = true;
        }

        if (shouldDetachWidget && null != m_upgradeWidget) {
            // Detaches rather than destroys; ObjectPoolAwake is where the widget gets destroyed.
            m_upgradeWidget.Detach(false);
        }
    }

	protected void InstantUpgrade(bool isUpgrade) {
	    // deprecated
	}
    #endregion
    #endregion
}

/*
 * Abstract base for grid buildings whose behaviour is split across sibling components. Pooled init
 * runs as a coroutine. It clears cached state, waits until the end of the frame, then looks up the
 * constructable, draggable, harvestable, selectable and upgradable siblings, the scene controls
 * and the grid item model. Only after that does it set the initialized flag. Until the flag is
 * set, Update does nothing; afterwards it drives the virtual once-per-second hook from unscaled
 * real time. The context menu and JSON hooks are empty defaults for subclasses to override.
 */
using UnityEngine;
using System.Collections;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Data;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using Jallatro.Serialization;
using UnityEngine.UI;
using System.Collections.Generic;
using Jallatro.Data.Transactions;

// This should become the base class for any gameobject that includes an Item (but should not be itemableobject) and utilizes a set of customizable behaviours
public abstract class ComponentizedObjectBehaviour : MonoBehaviour, IHUDContextMenuButtonHelper, IInitializableFromJSON
{
    #region General Members

    public const string BUILDING_PROGRESS_GRID_PREFAB = "BuildingProgressGrid";

    /// <summary>
    /// Gates Update. It is false from the start of pooled init until every cached reference and the
    /// model have been fetched.
    /// </summary>
    protected bool m_initalized = false;
    private float m_lastRealTimeUpdate = 0;
    private float m_oneSecondTimer = 0;
    protected GridItemModel m_model = null; // Base models for all gameobjects that utilize this class.

    /// <summary>
    /// Sibling components cached during pooled init. Each stays null when the GameObject lacks it,
    /// and the state properties below then fall back to false.
    /// </summary>
    protected ConstructableObjectBehaviour m_constructableComponent;
    protected DraggableObjectBehaviour m_draggableComponent;
    protected HarvestableObjectBehaviour m_harvestableComponent;
    protected SelectableObjectBehaviour m_selectableComponent;
    protected UpgradableObjectBehaviour m_upgradableComponent;

    protected UserCityControls m_sceneControls;

    #endregion

    #region Getters/Setters

    public GridItemModel Model { get { return m_model; } }

    public virtual bool IsSelected
    {
        get
        {
            return m_selectableComponent ? m_selectableComponent.IsSelected : false;
        }
    }

    public virtual bool IsDragging
    {
        get
        {
            return m_draggableComponent ? m_draggableComponent.IsDragging : false;
        }
    }

    protected bool IsSceneDragging
    {
        get
        {
            return m_sceneControls ? m_sceneControls.isPanning : false;
        }
    }

    protected GridLayoutGroup buildingProgressGrid
    {
        get
        {
            // Searches the children on every access and instantiates the prefab, parented to this
            // object, only when no grid is found. Returns null if the prefab can't be
            // instantiated.
            GridLayoutGroup grid = GetComponentInChildren<GridLayoutGroup>();
            if (grid == null)
            {
                GameObject mini = GameObjectUtil.InstantiateGameObject(BUILDING_PROGRESS_GRID_PREFAB);
                if (mini != null)
                {
                    mini.transform.SetParent(transform);
                    grid = mini.GetComponent<GridLayoutGroup>();
                }
            }
            return grid;
        }
    }

    #endregion

    #region MonoBehaviour Functions

    void Awake()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (!m_initalized)
        {
            return;
        }

        // only calculate deltaTime; dont use Time.deltaTime as it is scaled by Time.timeScale, which can be changed by other calls
        float deltaTime = Time.realtimeSinceStartup - m_lastRealTimeUpdate;
        // The timer is reset to zero rather than reduced by one, so leftover time is dropped. With
        // 0.4 s frames it reaches 1.2 before firing, and the next count starts again from 0.
        m_oneSecondTimer += deltaTime;
        if (m_oneSecondTimer >= 1)
        {
            UpdateOncePerSecond();
            m_oneSecondTimer = 0;
        }
        // Stored after the check so the next frame measures only its own elapsed time.
        // ObjectPoolAwake seeds it so the first delta isn't counted from startup.
        m_lastRealTimeUpdate = Time.realtimeSinceStartup;
    }

    #endregion

    #region Init

    private void InitModel()
    {
        // The as cast yields null when the item model isn't a GridItemModel, leaving Model null.
        m_model = ItemUtil.GetItemModel(gameObject, true) as GridItemModel;
    }

    #endregion

    #region Update

    protected virtual void UpdateOncePerSecond()
    {
        if (enabled)
        {
        }
    }

    #endregion

    #region IHudContextMenuButtonHelper

    /**
	 * Implements IInitializableFromJSON
	 * Sent out before any pooling event has called Awake/Start
	 */
    public virtual void InitializeCollectionFromJSON(string key, System.Collections.IEnumerable value)
    {
    }

    /**
	 * Implements IInitializableFromJSON
	 * This message will only be sent out after the pooling event has finished
	 */
    public virtual void PostInitFromJSON()
    {
    }

    public virtual bool IsContextMenuButtonEnabled(string buttonName)
    {
        return true;
    }

    public virtual string GetContextMenuButtonIconName(string buttonName)
    {
        return string.Empty;
    }

    public virtual string GetContextMenuButtonText(string buttonName)
    {
        return string.Empty;
    }

    public virtual void OnContextMenuButtonClick(string buttonName)
    {
    }

	public virtual bool ShouldShowRedDot(string buttonName)
	{
		return false;
	}

    #endregion

    #region IObjectPool

    IEnumerator ObjectPoolAwake()
    {
        m_lastRealTimeUpdate = Time.realtimeSinceStartup;
        m_oneSecondTimer = 0;
        m_model = null;
        m_initalized = false;
        m_constructableComponent = null;
        m_draggableComponent = null;
        m_harvestableComponent = null;
        m_selectableComponent = null;
        m_upgradableComponent = null;
        m_sceneControls = null;

        // Defers the component and model lookups to the end of the current frame, so everything
        // cached below is read after that point.
        yield return new WaitForEndOfFrame();

        m_constructableComponent = gameObject.GetComponent<ConstructableObjectBehaviour>();
        m_draggableComponent = gameObject.GetComponent<DraggableObjectBehaviour>();
        m_harvestableComponent = gameObject.GetComponent<HarvestableObjectBehaviour>();
        m_selectableComponent = gameObject.GetComponent<SelectableObjectBehaviour>();
        m_upgradableComponent = gameObject.GetComponent<UpgradableObjectBehaviour>();
        m_sceneControls = GameHelper.GetGameManagerComponent<UserCityControls>();

        InitModel();

        m_initalized = true;
    }

    public void RequestObjectPoolInit()
    {
        // StartCoroutine runs the coroutine up to its first yield immediately, so the initialized
        // flag is already false on return. When the object is inactive, nothing starts and the
        // flag keeps its previous value.
        if (gameObject.activeInHierarchy)
            StartCoroutine(ObjectPoolAwake());
    }

    public bool ObjectPoolInitComplete()
    {
        return m_initalized;
    }

    #endregion
}

/*
 * Lets a placed item be dragged across the city grid and rotated in quarter turns, and supplies
 * the move and rotate buttons of its context menu. Swipe callbacks feed positions into OnSwipe.
 * OnSwipe moves the item only during a drag, and only to a new footprint origin inside buildable
 * bounds, writing that origin to Model.coords. StartDrag and EndDrag bracket a drag: they set the
 * shared static currentObject, harden or soften the grid lines and swap the item's selection. Pool
 * initialisation must finish before the scene controller is cached.
 */
using System.Collections;
using UnityEngine;
using Jallatro.Constants;
using System.Collections.Generic;
using Jallatro.Utils;
using Jallatro.Helpers;
using Jallatro;

[RequireComponent(typeof(SelectableObjectBehaviour))]
public class DraggableObjectBehaviour : ComponentizedObjectBehaviour, IObjectPoolable
{

    #region Constants


    public const string MOVE_BUTTON_NAME = "MoveButton";
    public const string ROTATE_CLOCKWISE_BUTTON_NAME = "RotateClockwiseButton";
    public const string ROTATE_COUNTER_CLOCKWISE_BUTTON_NAME = "RotateCounterClockwiseButton";

    #endregion

    #region Fields

    bool m_isDragging = false; // Become False When Not Dragging
    /// <summary>
    /// This field is shared by every instance, so it records at most one dragged item; StartDrag
    /// sets it and EndDrag clears it.
    /// </summary>
    public static DraggableObjectBehaviour currentObject = null; // Becomes NULL When Not Dragging
    Vector3 m_lastSwipePosition;
    UserCitySceneController m_sceneController;
    [Jallatro.Serialization.InitializeFromJSON]
    public bool IsDraggable = true;
    private bool m_ObjectPoolInitialized;
    #endregion


    #region Properties

    public override bool IsDragging
    {
        get { return m_isDragging; }
    }

    #endregion

    #region Unity general methods

    /// <summary>
    ///   Catches IObjectPoolable initializtion just after object pool is ready.
    /// </summary>
    private IEnumerator ObjectPoolAwake()
    {   
        // Clears drag state left from an earlier use of this pooled object. It then waits for the
        // base component's pool init, polling every 0.1 seconds, before caching the scene
        // controller.
        m_lastSwipePosition = Vector3.zero;
        m_isDragging = false;

        base.RequestObjectPoolInit();

        while (!base.ObjectPoolInitComplete())
        {
            yield return new WaitForSeconds(0.1F); // arbitrary
        }

        Init();
        m_ObjectPoolInitialized = true;
    
    }
    
    public void RequestObjectPoolInit()
    {
        // If the object is inactive in the hierarchy, no coroutine starts and
        // ObjectPoolInitComplete keeps returning false.
        m_ObjectPoolInitialized = false;
        if (gameObject.activeInHierarchy == true)
        {
           StartCoroutine(ObjectPoolAwake());
        }
    }
    public bool ObjectPoolInitComplete()
    {  
        return m_ObjectPoolInitialized;
    }

    /// <summary>
    /// Init this instance.
    /// </summary>
    private void Init()
    {
        // This may be null outside the user city scene, and every use below checks for that.
        m_sceneController = GameHelper.GetGameManagerComponent<UserCitySceneController>();

    }

    #endregion

    #region Swipe methods

    public void OnSwipeStart(Vector3 swipeStartPosition, Vector3 swipePosition)
    {
        // Resetting the last position keeps the first OnSwipe of a new drag from being skipped as
        // a repeat, unless the swipe lands exactly on the origin.
        m_lastSwipePosition = Vector3.zero;
        StartDrag();
        OnSwipe(swipePosition);
        MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.BuildingDragStart);
    }

    public void OnSwipe(Vector3 swipePosition)
    {
        // Repeated calls with the same position do nothing, which also makes the OnSwipe inside
        // OnSwipeEnd a no-op when the end point matches the last swipe.
        if (m_lastSwipePosition != swipePosition)
        {
            m_lastSwipePosition = swipePosition;

            if (m_isDragging && this.transform.position != swipePosition && GridSystemManager.instance)
            {

                GridFootprint self = GameObjectUtil.GetComponent<GridFootprint>(gameObject, false);
                if (self != null)
                {
                    {
                        // Converts the world position to the grid cell the footprint would start
                        // at. The item only moves when that cell changes and the whole footprint
                        // stays within buildable bounds, so swipes smaller than a cell leave it
                        // where it is.
                        GridCoordinates footprintOrigin = GridUtil.GetFootprintOrigin(swipePosition, self.FootprintSize);

                        // If they have moved...
                        if (!Model.coords.Equals(footprintOrigin))
                        {
                            // Check if they are interacting with a buildable area
                            if (GridHelper.instance.IsFootprintWithinBuildableBounds(self, footprintOrigin))
                            {
                                // ... and move them
                                transform.position = swipePosition;
                                Model.coords = (footprintOrigin); // Wich is the grid offset
                                GridSystemManager.instance.RefreshItemInGrid(gameObject, false, true);
                                if (m_sceneController != null)
                                {
                                    m_sceneController.RefreshAcceptButtonInteractable();
                                }
                                MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.BuildingDrag);
                            }
                        }
                    }
                }

            }
        }
    }

    public void OnSwipeEnd(Vector3 swipePosition)
    {
        OnSwipe(swipePosition);

        if (m_isDragging)
        {
            EndDrag();
        }

        // The end sound plays even when no drag was in progress.
        MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.BuildingDragEnd);
    }

    #endregion


    #region ContextMenu methods

    public override bool IsContextMenuButtonEnabled(string buttonName)
    {
        // Only the move button has a condition, so every other name counts as enabled. Without a
        // scene controller the move button stays enabled.
        bool result = true;

        switch (buttonName)
        {
            //Disable the Move Button while transitioning
            case MOVE_BUTTON_NAME:

                if (m_sceneController)
                {
                    result = !m_sceneController.isTransitioningBetweenModes;

                }
                else
                {
                    result = true;
                }

                break;
        }

        return result;
    }

    public override string GetContextMenuButtonIconName(string buttonName)
    {
        // Unknown button names get an empty icon name.
        string iconName = string.Empty;

        switch (buttonName)
        {
            case MOVE_BUTTON_NAME:
                iconName = "MoveIcon";
                break;

            case ROTATE_CLOCKWISE_BUTTON_NAME:
                iconName = "RotateClockwiseIcon";
                break;

            case ROTATE_COUNTER_CLOCKWISE_BUTTON_NAME:
                iconName = "RotateCounterClockwiseIcon";
                break;
        }

        return iconName;
    }

    public override void OnContextMenuButtonClick(string buttonName)
    {
        switch (buttonName)
        {
            case MOVE_BUTTON_NAME:
                if (m_sceneController)
                {
                    m_sceneController.StartDesignMode();
                }
                m_selectableComponent.RefreshContextMenu();
                break;

            case ROTATE_CLOCKWISE_BUTTON_NAME:
                RotateClockwise();
                break;

            case ROTATE_COUNTER_CLOCKWISE_BUTTON_NAME:
                RotateCounterClockwise();
                break;
        }
    }

    #endregion

    #region Drag and Rotate methods

    //Methods called by UserCitySceneController

    public void StartDrag()
    {
        m_isDragging = true;
        currentObject = this;
        // Selection is dropped for the length of the drag and restored in EndDrag.
        if (IsSelected)
        {
            m_selectableComponent.Deselect();
        }
        GridSystemManager.instance.HardenGridLines(false);
    }

    public void EndDrag()
    {
        // The item is snapped to the grid before any road-facing rotation; only then is the drag
        // state cleared and the item reselected if needed.
        GridUtil.SnapItemToGrid(gameObject);
        if (GridSystemManager.instance)
        {
            GridSystemManager.instance.SoftenGridLines(false);
        }

        if (RoadManager.instance)
        {
            RoadManager.instance.RotateItemToRoad(gameObject);
        }

        m_isDragging = false;
        currentObject = null;
        if (!m_selectableComponent.IsSelected)
        {
            m_selectableComponent.Select();
        }
    }


    //Public methods
    public void RotateClockwise()
    {
        // Rotation is a quarter-turn index from 0 to 3 that wraps around: 3 plus one becomes 0,
        // and in RotateCounterClockwise 0 minus one becomes 3.
        int newRotation = Model.rotation + 1;
        if (newRotation > 3)
        {
            newRotation = 0;
        }
        Model.rotation = (newRotation); // wich is the front side direction

        ItemUtil.RotateItem(gameObject, newRotation);
    }

    public void RotateCounterClockwise()
    {
        int newRotation = Model.rotation - 1;
        if (newRotation < 0)
        {
            newRotation = 3;
        }
        Model.rotation = (newRotation); // wich is the front side direction

        ItemUtil.RotateItem(gameObject, newRotation);
    }

    #endregion


}

/*
 * Turns touch and mouse input into city-view actions. Taps harvest, select or deselect grid items
 * and roads; one-finger swipes drag an item, draw a road or pan; two-finger swipes pan; pinches
 * and the scroll wheel zoom. EasyTouch events registered in Awake feed the handlers, which share
 * flags such as m_isPanning, m_isPinching and m_isTouch2Fingers so that one gesture does not run
 * inside another. Panning and zooming are handed to the DampCameraPan and DampCameraZoom
 * components found on cam, and most handlers first check the enable flags, open dialogs and UI
 * focus.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserCityControls : MonoBehaviour
{
    public Camera cam;
    /// <summary>
    /// Padding in grid cells trimmed from each side of the pan clamp area; ClampPanToGridEdge
    /// multiplies each value by 10 to get world units.
    /// </summary>
    public int panGridPaddingZMin = 5;
    public int panGridPaddingZMax = 5;
    public int panGridPaddingXMin = 2;
    public int panGridPaddingXMax = 10;

    /// <summary>
    /// Smoothing times written to DampCameraPan: the normal one on every StartPan, the fast one
    /// when EndPan detects a flick.
    /// </summary>
    public float normalPanSmoothTime = 0.05f;
    public float fastPanSmoothTime = 0.25f;

    public bool fastSwipeEnabled = true;
    /// <summary>
    /// A release counts as a flick when swipeLength / actionTime is above the threshold; the
    /// multiplier then scales swipeVector to carry the pan further.
    /// </summary>
    public float fastSwipeVelocityThreshold = 1500.0f;
    public float fastSwipeVectorMultiplier = 2.0f;

    /// <summary>
    /// The divisor scales pinch speed in CalculateZoomDelta; the multiplier scales the raw scroll
    /// axis in Update.
    /// </summary>
    public float pinchZoomDivisor = 100.0f;
    public float scrollWheelZoomMultiplier = 20.0f;

    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one returned.
    /// </summary>
    private static UserCityControls m_instance;

    private bool m_tapEnabled = true;
    private bool m_dragEnabled = true;
    private bool m_panEnabled = true;
    private bool m_zoomEnabled = true;
    /// <summary>
    /// Item and road dragging in OnSwipeStart needs both this and m_dragEnabled to be true.
    /// </summary>
    private bool m_areItemsDraggable;
    /// <summary>
    /// m_isPinching stops a two-finger pan from starting during a pinch; m_isTouch2Fingers makes
    /// the one-finger swipe handlers ignore events while two fingers are down.
    /// </summary>
    private bool m_isPinching;
    private bool m_isTouch2Fingers;
    /// <summary>
    /// Anchors captured in StartPan; PanBy measures every move from these start values rather than
    /// from the previous frame.
    /// </summary>
    private Vector3 m_swipeStartCoordinates;
    private Vector3 m_swipeStartCameraFocusCoordinates;
    /// <summary>
    /// True from StartPan until EndPan or CancelPan; the swipe handlers only pan while it is set.
    /// </summary>
    private bool m_isPanning;
    private bool m_isZooming;

    private DampCameraPan m_cameraPan;
    private DampCameraZoom m_cameraZoom;

    public UserCityControls()
    {
    }

    public static UserCityControls instance
    {
        get
        {
            return m_instance;
        }
    }

    public bool areItemsDraggable
    {
        get
        {
            return m_areItemsDraggable;
        }
        set
        {
            m_areItemsDraggable = value;
        }
    }

    public bool isPanning
    {
        get
        {
            return m_isPanning;
        }
    }

    public bool tapEnabled
    {
        get
        {
            return m_tapEnabled;
        }
        set
        {
            m_tapEnabled = value;
        }
    }

    public bool dragEnabled
    {
        get
        {
            return m_dragEnabled;
        }
        set
        {
            m_dragEnabled = value;
        }
    }

    /// <summary>
    /// Disabling cancels a pan in progress at once; enabling only sets the flag.
    /// </summary>
    public bool panEnabled
    {
        get
        {
            return m_panEnabled;
        }
        set
        {
            m_panEnabled = value;
            if (!m_panEnabled)
            {
                CancelPan();
            }
        }
    }

    /// <summary>
    /// Disabling cancels any zoom in progress at once; enabling only sets the flag.
    /// </summary>
    public bool zoomEnabled
    {
        get
        {
            return m_zoomEnabled;
        }
        set
        {
            m_zoomEnabled = value;
            if (!m_zoomEnabled)
            {
                CancelZoom();
            }
        }
    }

    /// <summary>
    /// Handlers are registered here so they are in place before any gesture arrives. The initial
    /// clamp runs only if cam is assigned, and ClampPanToGridEdge itself also needs a
    /// GridSystemManager instance to exist at this point.
    /// </summary>
    private void Awake()
    {
        m_instance = this;

        // Register events on Awake to guarantee they get registered
        EasyTouch.On_SimpleTap += OnSimpleTap;
        EasyTouch.On_LongTap += OnLongTap;

        EasyTouch.On_TouchStart2Fingers += OnTouchStart2Fingers;
        EasyTouch.On_TouchUp2Fingers += OnTouchUp2Fingers;

        EasyTouch.On_PinchIn += OnPinchIn;
        EasyTouch.On_PinchOut += OnPinchOut;
        EasyTouch.On_PinchEnd += OnPinchEnd;

        EasyTouch.On_SwipeStart += OnSwipeStart;
        EasyTouch.On_Swipe += OnSwipe;
        EasyTouch.On_SwipeEnd += OnSwipeEnd;

        EasyTouch.On_SwipeStart2Fingers += OnSwipeStart2Fingers;
        EasyTouch.On_Swipe2Fingers += OnSwipe2Fingers;
        EasyTouch.On_SwipeEnd2Fingers += OnSwipeEnd2Fingers;

        if (cam != null)
        {
            m_cameraPan = cam.GetComponent<DampCameraPan>();
            ClampPanToGridEdge();

            m_cameraZoom = cam.GetComponent<DampCameraZoom>();
        }
    }

    /// <summary>
    /// Scroll zoom: a raw axis of 0.1 times the multiplier of 20 gives ZoomBy(2). A positive scroll
    /// uses the same sign as a pinch-in.
    /// </summary>
    private void Update()
    {
        if (m_zoomEnabled)
        {
            float axis = Input.GetAxis("Mouse ScrollWheel") * scrollWheelZoomMultiplier;
            if (axis != 0.0f && CanZoom())
            {
                ZoomBy(axis);
            }
        }
    }

    /// <summary>
    /// Removes every handler added in Awake, so the static events no longer call into this
    /// destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        EasyTouch.On_SimpleTap -= OnSimpleTap;
        EasyTouch.On_LongTap -= OnLongTap;

        EasyTouch.On_TouchStart2Fingers -= OnTouchStart2Fingers;
        EasyTouch.On_TouchUp2Fingers -= OnTouchUp2Fingers;

        EasyTouch.On_PinchIn -= OnPinchIn;
        EasyTouch.On_PinchOut -= OnPinchOut;
        EasyTouch.On_PinchEnd -= OnPinchEnd;

        EasyTouch.On_SwipeStart -= OnSwipeStart;
        EasyTouch.On_Swipe -= OnSwipe;
        EasyTouch.On_SwipeEnd -= OnSwipeEnd;

        EasyTouch.On_SwipeStart2Fingers -= OnSwipeStart2Fingers;
        EasyTouch.On_Swipe2Fingers -= OnSwipe2Fingers;
        EasyTouch.On_SwipeEnd2Fingers -= OnSwipeEnd2Fingers;
    }

    /// <summary>
    /// Priority order: a harvest indicator on the picked object's parent, then the top item at the
    /// tapped cell (harvest it if that yields more than 0, otherwise select it), then a road, and
    /// finally deselect. The pan is cancelled first, even when taps are ignored.
    /// </summary>
    private void OnSimpleTap(Gesture gesture)
    {
        CancelPan();

        if (m_tapEnabled == false || Jallatro.Utils.UIUtil.DoesUIHaveFocus() == true || GridSystemManager.instance == null || RoadManager.instance == null)
        {
            return;
        }

        if (gesture.pickObject && gesture.pickObject.transform.parent)
        {
            HarvestIndicator harvestIndicator = gesture.pickObject.transform.parent.GetComponent<HarvestIndicator>();
            // Indicators are ignored while a harvest-all is already running.
            if (MonoBehaviourSingleton<HarvestManager>.instance.isHarvestingAll == false && harvestIndicator)
            {
                harvestIndicator.OnSimpleTap();
                return;
            }
        }

        GridCoordinates gridCoords = Jallatro.Utils.GridUtil.SnapToGrid(Jallatro.Utils.CameraUtil.GetCoordinatesOfGesturePosition(cam, gesture.position));

        // If more than one, we will use the last one added (top of stack for now)
        List<GameObject> objects = GridSystemManager.instance.GetItemsAtCoordinates(gridCoords);

        if (objects != null && objects.Count > 0)
        {
            // The last item in the list is treated as the top of the cell's stack.
            GameObject baseObject = objects[objects.Count - 1];
            // attempt to harvest this item before selecting
            HarvestableObjectBehaviour harvestable = Jallatro.Utils.GameObjectUtil.GetComponent<HarvestableObjectBehaviour>(baseObject, true);
            // A harvest that returns 0 falls through to selection, so tapping an item with nothing
            // to collect selects it.
            if (MonoBehaviourSingleton<HarvestManager>.instance.isHarvestingAll == false && harvestable && harvestable.Harvest() > 0)
            {
                return;
            }
            SelectableObjectBehaviour selectable = Jallatro.Utils.GameObjectUtil.GetComponent<SelectableObjectBehaviour>(baseObject, true);
            if (selectable)
            {
                // Selected, so don't try to deselect
                selectable.OnSimpleTap();
                return;
            }
        }

        // If we didn't hit anything, then try to select a road
        if (RoadManager.instance.IsRoadAtCoordinates(gridCoords))
        {
            RoadManager.instance.OnSimpleTap();
            return;
        }

        // Clear any selections
        if (SelectableObjectBehaviour.currentObject != null)
        {
            SelectableObjectBehaviour.currentObject.Deselect();
        }
        else if (RoadManager.instance.isSelected)
        {
            RoadManager.instance.Deselect();
        }
    }

    /// <summary>
    /// Follows the same order as OnSimpleTap, but an indicator starts HarvestAll(null) and an
    /// enabled harvestable is harvested and then passed to HarvestAll. Unlike a simple tap, hitting
    /// nothing leaves the selection unchanged.
    /// </summary>
    private void OnLongTap(Gesture gesture)
    {
        CancelPan();

        if (m_tapEnabled == false || Jallatro.Utils.UIUtil.DoesUIHaveFocus() == true || GridSystemManager.instance == null || RoadManager.instance == null)
        {
            return;
        }

        if (gesture.pickObject && gesture.pickObject.transform.parent)
        {
            HarvestIndicator harvestIndicator = gesture.pickObject.transform.parent.GetComponent<HarvestIndicator>();
            // Unlike the simple tap, this also requires the indicator component to be enabled.
            if (MonoBehaviourSingleton<HarvestManager>.instance.isHarvestingAll == false && harvestIndicator && harvestIndicator.enabled == true)
            {
                // This will gather ALL the stuff
                MonoBehaviourSingleton<HarvestManager>.instance.HarvestAll(null);
                return;
            }
        }

        GridCoordinates gridCoords = Jallatro.Utils.GridUtil.SnapToGrid(Jallatro.Utils.CameraUtil.GetCoordinatesOfGesturePosition(cam, gesture.position));

        // If more than one, we will use the last one added (top of stack for now)
        List<GameObject> objects = GridSystemManager.instance.GetItemsAtCoordinates(gridCoords);

        if (objects != null && objects.Count > 0)
        {
            GameObject baseObject = objects[objects.Count - 1];
            // attempt to harvest this item before selecting
            HarvestableObjectBehaviour harvestable = Jallatro.Utils.GameObjectUtil.GetComponent<HarvestableObjectBehaviour>(baseObject, true);
            if (MonoBehaviourSingleton<HarvestManager>.instance.isHarvestingAll == false && harvestable && harvestable.IsHarvestEnabled() == true)
            {
                // Manually harvest this item, then call off ALL the harvesting
                harvestable.Harvest();
                MonoBehaviourSingleton<HarvestManager>.instance.HarvestAll(harvestable);
                return;
            }
            SelectableObjectBehaviour selectable = Jallatro.Utils.GameObjectUtil.GetComponent<SelectableObjectBehaviour>(baseObject, true);
            if (selectable)
            {
                // Selected, so don't try to deselect
                selectable.OnLongTap();
                return;
            }
        }

        // If we didn't hit anything, then try to select a road
        if (RoadManager.instance.IsRoadAtCoordinates(gridCoords))
        {
            RoadManager.instance.OnLongTap();
            return;
        }
    }

    /// <summary>
    /// Putting down a second finger cancels any one-finger pan, so a two-finger gesture starts from
    /// a clean state.
    /// </summary>
    private void OnTouchStart2Fingers(Gesture gesture)
    {
        CancelPan();

        m_isTouch2Fingers = true;
    }

    private void OnTouchUp2Fingers(Gesture gesture)
    {
        m_isTouch2Fingers = false;
    }

    /// <summary>
    /// m_isPinching is set even when zoom is disabled, so a two-finger pan stays blocked for the
    /// whole pinch. A pinch-in zooms by a positive delta and a pinch-out by a negative one.
    /// </summary>
    private void OnPinchIn(Gesture gesture)
    {
        m_isPinching = true;

        if (m_zoomEnabled && CanZoom())
        {
            m_isZooming = true;

            float delta = CalculateZoomDelta(gesture);
            // CalculateZoomDelta returns 0 for non-positive pinch or time deltas, and those frames
            // are skipped.
            if (delta > 0.0f)
            {
                ZoomBy(delta);
            }
        }
    }

    private void OnPinchOut(Gesture gesture)
    {
        m_isPinching = true;

        if (m_zoomEnabled && CanZoom())
        {
            m_isZooming = true;

            float delta = CalculateZoomDelta(gesture);
            if (delta > 0.0f)
            {
                ZoomBy(-delta);
            }
        }
    }

    private void OnPinchEnd(Gesture gesture)
    {
        if (m_isZooming)
        {
            m_isZooming = false;
        }

        m_isPinching = false;
    }

    /// <summary>
    /// Ignored while two fingers are down. Dragging is tried first: items from the top of the stack
    /// downward, then a road if a road is already selected and the start cell holds road. Panning
    /// starts only when nothing was dragged.
    /// </summary>
    private void OnSwipeStart(Gesture gesture)
    {
        if (m_isTouch2Fingers)
        {
            return;
        }

        // Since SwipeStart/Swipe/SwipeEnd are for 1 finger, we can reuse them for DragObject logic too
        bool itemWasDragged = false;
        bool roadWasDragged = false;

        if (m_dragEnabled && m_areItemsDraggable)
        {
            // The cell is picked from where the finger first landed (startPosition), not from
            // where the swipe was recognised.
            Vector3 startWorldPos = Jallatro.Utils.CameraUtil.GetCoordinatesOfGesturePosition(cam, gesture.startPosition);
            GridCoordinates gridCoords = Jallatro.Utils.GridUtil.SnapToGrid(startWorldPos);

            // Check if any items are draggable at this location
            List<GameObject> objects = GridSystemManager.instance.GetItemsAtCoordinates(gridCoords);
            if (objects != null && objects.Count > 0)
            {
                // Scan the objects from highest shelf down and drag the first draggable one.
                for (int i = objects.Count-1; i >= 0; --i)
                {
                    GameObject currObject = objects[i];
                    DraggableObjectBehaviour draggable = Jallatro.Utils.GameObjectUtil.GetComponent<DraggableObjectBehaviour>(currObject, true);
                    if (draggable && draggable.IsDraggable)
                    {
                        Vector3 currWorldPos = Jallatro.Utils.CameraUtil.GetCoordinatesOfGesturePosition(cam, gesture.position);
                        draggable.OnSwipeStart(startWorldPos, currWorldPos);

                        itemWasDragged = true;
                        break;
                    }
                }
            }

            // If we didn't find a good object to drag, try dragging a road
            if (!itemWasDragged && RoadManager.instance && RoadManager.instance.isSelected)
            {
                if (RoadManager.instance.IsRoadAtCoordinates(gridCoords))
                {
                    // Road drawing starts only on a cell holding road, and only while a road is
                    // already selected.
                    RoadManager.instance.StartDraw(gridCoords);
                    roadWasDragged = true;
                }
            }
        }

        // Attempt to pan only if didn't drag an object
        if (!itemWasDragged && !roadWasDragged && CanPan())
        {
            StartPan(gesture);
        }
    }

    /// <summary>
    /// Routes each move to whichever mode OnSwipeStart began, in the same order of precedence: the
    /// current draggable, road drawing, then panning. Pan frames with zero delta are skipped.
    /// </summary>
    private void OnSwipe(Gesture gesture)
    {
        if (!m_isTouch2Fingers)
        {
            if (DraggableObjectBehaviour.currentObject != null)
            {
                Vector3 worldPos = Jallatro.Utils.CameraUtil.GetCoordinatesOfGesturePosition(cam, gesture.position);
                DraggableObjectBehaviour.currentObject.OnSwipe(worldPos);
            }
            else if (RoadManager.instance && RoadManager.instance.isDrawing)
            {
                GridCoordinates gridCoords = Jallatro.Utils.GridUtil.SnapToGrid(Jallatro.Utils.CameraUtil.GetCoordinatesOfGesturePosition(cam, gesture.position));
                RoadManager.instance.Draw(gridCoords);
            }
            else if (m_isPanning && gesture.deltaPosition != Vector2.zero)
            {
                PanBy(gesture.position);
            }
        }
    }

    /// <summary>
    /// Ends whichever mode is active, using the same order of precedence as OnSwipe.
    /// </summary>
    private void OnSwipeEnd(Gesture gesture)
    {
        if (!m_isTouch2Fingers)
        {
            if (DraggableObjectBehaviour.currentObject != null)
            {
                Vector3 worldPos = Jallatro.Utils.CameraUtil.GetCoordinatesOfGesturePosition(cam, gesture.position);
                DraggableObjectBehaviour.currentObject.OnSwipeEnd(worldPos);
            }
            else if (RoadManager.instance && RoadManager.instance.isDrawing)
            {
                GridCoordinates gridCoords = Jallatro.Utils.GridUtil.SnapToGrid(Jallatro.Utils.CameraUtil.GetCoordinatesOfGesturePosition(cam, gesture.position));
                RoadManager.instance.EndDraw(gridCoords);
            }
            else if (m_isPanning)
            {
                EndPan(gesture);
            }
        }
    }

    /// <summary>
    /// A two-finger pan starts only while no pinch is in progress; the same CanPan checks apply as
    /// for one finger.
    /// </summary>
    private void OnSwipeStart2Fingers(Gesture gesture)
    {
        if (!m_isPinching && CanPan())
        {
            StartPan(gesture);
        }
    }

    private void OnSwipe2Fingers(Gesture gesture)
    {
        if (m_isPanning && gesture.deltaPosition != Vector2.zero)
        {
            PanBy(gesture.position);
        }
    }

    private void OnSwipeEnd2Fingers(Gesture gesture)
    {
        if (m_isPanning)
        {
            EndPan(gesture);
        }
    }

    /// <summary>
    /// Returns false when panning is disabled, a dialog is open, or the UI has focus.
    /// </summary>
    private bool CanPan()
    {
        bool result = m_panEnabled;
        if (m_panEnabled)
        {
            if (DialogManager.instance != null && DialogManager.instance.currentDialog != null)
            {
                result = false;
            }
            else if (Jallatro.Utils.UIUtil.DoesUIHaveFocus() == true)
            {
                result = false;
            }
        }
        return result;
    }

    /// <summary>
    /// Resetting smoothTime here undoes the fast smoothing left over from a previous flick. Both
    /// anchors must be captured together, because PanBy offsets the start focus by the finger's
    /// travel from the start point.
    /// </summary>
    private void StartPan(Gesture gesture)
    {
        m_isPanning = true;
        if (m_cameraPan != null)
        {
            m_cameraPan.StartPan();
            m_cameraPan.smoothTime = normalPanSmoothTime;
        }

        m_swipeStartCoordinates = Jallatro.Utils.CameraUtil.GetCoordinatesOfGesturePosition(cam, gesture.position);
        m_swipeStartCameraFocusCoordinates = Jallatro.Utils.CameraUtil.GetCameraFocusCoordinates(cam);
    }

    /// <summary>
    /// Example: a swipeLength of 600 over an actionTime of 0.3 gives 2000, which is above the
    /// default threshold of 1500, so the release is handled as a flick. An actionTime of 0 with a
    /// nonzero length gives infinity, which also counts as a flick.
    /// </summary>
    private void EndPan(Gesture gesture)
    {
        float velocity = gesture.swipeLength / gesture.actionTime;
        if (fastSwipeEnabled && velocity > fastSwipeVelocityThreshold)
        {
            if (m_cameraPan != null)
            {
                m_cameraPan.smoothTime = fastPanSmoothTime;
            }

            // Example: startPosition (100,100) plus swipeVector (300,0) times 2 gives a target of
            // (700,100) in screen space, which PanBy then converts to world space.
            Vector2 fastPanPosition = gesture.startPosition + (gesture.swipeVector * fastSwipeVectorMultiplier);
            PanBy(fastPanPosition);
        }
        // This is important for preventing the jitter bug
        // When you pan the map, the one-finger swipe doesn't deactivate until you take both fingers off the screen
        // As a result, ALL the cells in the delta position seem to highlight temporarily
        // By adding this last 'pan', we can force it to go to where you let go, so there's no delta
        // We also don't need to do this for a fast pan, because the momentum would carry through anyways
        else if (gesture.deltaPosition != Vector2.zero)
        {
            // Try to pan one last time to prevent jitter where previous deltaPosition is still the same, but doesn't detect delta
            PanBy(gesture.position);
        }

        // Cleared on both branches, so later swipe events no longer pan until the next StartPan.
        m_isPanning = false;
    }

    /// <summary>
    /// Public entry for moving the camera that bypasses the gesture state; lockPan is passed
    /// through to DampCameraPan unchanged.
    /// </summary>
    public void PanTo(Vector3 worldPosition, bool lockPan)
    {
        if (m_cameraPan != null)
        {
            m_cameraPan.PanTo(worldPosition, lockPan);
        }
    }

    /// <summary>
    /// Moves the camera opposite to the finger's world travel. Example: start point (50,0,50),
    /// start focus (100,0,100), finger now over (60,0,50) gives a diff of (10,0,0) and a target of
    /// (90,0,100).
    /// </summary>
    private void PanBy(Vector2 gesturePosition)
    {
        Vector3 currentWorldPos = Jallatro.Utils.CameraUtil.GetCoordinatesOfGesturePosition(cam, gesturePosition);
        Vector3 worldDiff = currentWorldPos - m_swipeStartCoordinates;
        if (worldDiff != Vector3.zero)
        {
            Vector3 panTo = m_swipeStartCameraFocusCoordinates - worldDiff;
            if (m_cameraPan != null)
            {
                m_cameraPan.PanTo(panTo, false);
            }
        }
    }

    /// <summary>
    /// Clears the local flag and also tells DampCameraPan to cancel, so a pan in progress stops at
    /// once.
    /// </summary>
    private void CancelPan()
    {
        m_isPanning = false;
        if (m_cameraPan != null)
        {
            m_cameraPan.CancelPan();
        }
    }

    /// <summary>
    /// Besides its own dialog and focus checks, zoom also needs CanPan, so disabling pan blocks
    /// zoom as well.
    /// </summary>
    private bool CanZoom()
    {
        bool result = true;
        if (DialogManager.instance != null && DialogManager.instance.currentDialog != null)
        {
            result = false;
        }
        else if (Jallatro.Utils.UIUtil.DoesUIHaveFocus() == true)
        {
            result = false;
        }
        else if (!CanPan())
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Converts pinch speed into a zoom step. Example: a deltaPinch of 5 over a deltaTime of 0.02
    /// gives 250, divided by 100 for a step of 2.5. Both inputs must be positive, otherwise the
    /// result is 0.
    /// </summary>
    private float CalculateZoomDelta(Gesture gesture)
    {
        float delta = 0.0f;
        if (gesture.deltaPinch > 0.0f && gesture.deltaTime > 0.0f)
        {
            delta = (gesture.deltaPinch / gesture.deltaTime) / pinchZoomDivisor;
        }
        return delta;
    }

    /// <summary>
    /// Does nothing when cam had no DampCameraZoom at Awake.
    /// </summary>
    private void ZoomBy(float delta)
    {
        if (m_cameraZoom != null)
        {
            m_cameraZoom.ZoomBy(delta);
        }
    }

    /// <summary>
    /// Clears the zooming flag and stops any zoom in progress on DampCameraZoom.
    /// </summary>
    private void CancelZoom()
    {
        m_isZooming = false;
        if (m_cameraZoom != null)
        {
            m_cameraZoom.CancelZoom();
        }
    }



    /////////////////////////////////////////////////////////////////
    /////////////////////////////////////////////////////////////////
    public void ClampPanToGridEdge()
    {
        // With the default padding, the clamp runs from min (20, 0, 50) to max (10*(31-10), 0,
        // 10*(25-5)) = (210, 0, 200). Nothing is clamped without a pan component or a grid
        // manager.
        if (m_cameraPan != null && GridSystemManager.instance)
        {
            // Clamp to ENTIRE grid, so there's edge padding
            Vector3 gridCoordMin = new Vector3((float)(10 * panGridPaddingXMin), 0.0f, (float)(10 * panGridPaddingZMin));
            Vector3 gridCoordMax = new Vector3((float)(10 * (31 - panGridPaddingXMax)), 0.0f, (float)(10 * (25 - panGridPaddingZMax)));
            m_cameraPan.EnableClamp(gridCoordMin, gridCoordMax);
        }
    }

    /// <summary>
    /// Converts the populated cell rectangle to world units; the max side adds 1 so the far cell is
    /// fully inside. Example: xMin 3 and xMax 7 give 30 to 80. With enableClamp false, no clamp is
    /// installed, but the camera is still moved back inside once.
    /// </summary>
    public void ClampPanToPopulatedGrid(bool enableClamp = true)
    {
        if (m_cameraPan != null && GridSystemManager.instance)
        {
            Rect populatedGrid = GridSystemManager.instance.GetPopulatedGridRect();

            // Min: entire left edge of left most cell
            // Max: entire bottom edge of top most cell
            // Clamp to POPULATED grid, so there's no padding
            Vector3 gridCoordMin = new Vector3(10 * (populatedGrid.xMin), 0.0f, 10 * (populatedGrid.yMin));
            Vector3 gridCoordMax = new Vector3(10 * (populatedGrid.xMax + 1), 0.0f, 10 * (populatedGrid.yMax + 1));
            if (enableClamp)
            {
                m_cameraPan.EnableClamp(gridCoordMin, gridCoordMax);
            }

            // The focus is read from the Camera on the pan component, not from the cam field; the
            // camera pans only when its focus lies outside the bounds.
            Vector3 currentFocus = Jallatro.Utils.CameraUtil.GetCameraFocusCoordinates(m_cameraPan.GetComponent<Camera>());
            Vector3 panTo = Jallatro.Utils.CameraUtil.ClampCoordinates(currentFocus, gridCoordMin, gridCoordMax);
            if (currentFocus != panTo)
            {
                m_cameraPan.PanTo(panTo, false);
            }
        }
    }
}

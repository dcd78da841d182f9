/*
 * Turns a single finger touch outside the UI into an on-screen virtual joystick and broadcasts its
 * movement through three static events. EasyTouch handlers claim a finger and its start point as
 * the stick centre, track the finger's offset clamped to areaZoneRadius, and release the finger on
 * lift. Each frame, Update converts that offset into a dead-zone-scaled axis, shows or hides the
 * touch and thumb graphics, and raises start, move and end events from changes in the axis. Update
 * does nothing until WaitForJoystickPanel has reparented the graphics under the UI manager's
 * joystick panel and built the pulse pool. TriggerPulse cycles through that pool to play scale
 * animations at screen positions.
 */
using UnityEngine;

public class UltraJoystick : MonoBehaviour
{
    public delegate void JoystickMoveStartHandler(UltraJoystickMove move);
    /// <summary>
    /// Static, so listeners subscribe without a reference to the joystick; each event carries the
    /// joystick's name, current axis and claimed finger index.
    /// </summary>
    public static event JoystickMoveStartHandler On_JoystickMoveStart;
    public delegate void JoystickMoveHandler(UltraJoystickMove move);
    public static event JoystickMoveHandler On_JoystickMove;
    public delegate void JoystickMoveEndHandler(UltraJoystickMove move);
    public static event JoystickMoveEndHandler On_JoystickMoveEnd;
    
    // EasyTouch defines 10 fingerIndex; set to -1 so it can't be confused with 0
    private static int JOYSTICK_INDEX_DEFAULT = -1;

    public GameObject touchImage;
    public GameObject thumbImage;
    public GameObject pulseImage; 
    /// <summary>
    /// Both radii are compared against offsets that TransformScreenToPanel has already converted
    /// into UI root units.
    /// </summary>
    public float areaZoneRadius = 100.0f; // x pixels
    public float deadZoneRadius = 20.0f; // x pixels
    public float LongTapTime = 0.3f;

    public float pulseScaleFrom = 1.5f;
    public float pulseScaleTo = 1.5f;  
    public float pulseDuration = 1.0f;
    public int maxPulses = 1;
    
    // -------------------------------------------------------------------------

    private enum MessageName
    {
        On_JoystickMoveStart,
        On_JoystickMove,
        On_JoystickMoveEnd
    }
    
    /// <summary>
    /// Zero whenever no single claimed touch is active; its change away from zero and back drives
    /// the start and end events.
    /// </summary>
    private Vector2 m_joystickAxis; // normalized -1 to 1
    private Vector2 m_joystickCenter; // x,y pixels from bottom left
    private Vector2 m_joystickTouch; // x,y pixels from m_joystickCenter
    /// <summary>
    /// Holds JOYSTICK_INDEX_DEFAULT (-1) while no finger owns the stick.
    /// </summary>
    private int m_joystickIndex;
    
    /// <summary>
    /// Parallel arrays of length maxPulses; a slot's tween entry is non-null only while its pulse
    /// is playing.
    /// </summary>
    private LTDescr[] m_pulseTweens;
    private GameObject[] m_pulseObjects;
    /// <summary>
    /// Next slot to use, wrapping to 0 after the last, so once all slots are busy the oldest pulse
    /// is restarted.
    /// </summary>
    private int m_pulseIndex;

    /// <summary>
    /// Set when a start event fires, so that exactly one end event follows it.
    /// </summary>
    private bool m_sendJoystickEndEvent;
    private bool m_isJoystickVisible;
    /// <summary>
    /// Set only by WaitForJoystickPanel; Update returns early until then.
    /// </summary>
    private bool m_initialized;
    
    // ------------------------------------------------------------------------
    
    private void Start()
    {
        // NOTE: assumes one Joystick object in scene and only one EasyTouch object in scene
        EasyTouch.instance.longTapTime = LongTapTime;

        EasyTouch.On_TouchStart += On_TouchStart;
        EasyTouch.On_TouchDown += On_TouchDown;
        EasyTouch.On_TouchUp += On_TouchUp;

        VirtualScreen.ComputeVirtualScreen();
        
        // Marks no finger as claimed before any touch event can arrive.
        ResetJoystick();
        HideJoystick();
        StartCoroutine(WaitForJoystickPanel());
    }

    private void OnDestroy()
    {
        // The EasyTouch events are static and would otherwise keep calling into this destroyed
        // component.
        EasyTouch.On_TouchStart -= On_TouchStart;
        EasyTouch.On_TouchDown -= On_TouchDown;
        EasyTouch.On_TouchUp -= On_TouchUp;
        
        // reset pulses
        for (int pulseIndex = 0; pulseIndex < maxPulses; ++pulseIndex)
        {
            // Cancels any running pulse tween and hides its object before the arrays are dropped.
            ResetPulse(pulseIndex);
        }
        m_pulseTweens = null;
        m_pulseObjects = null;
        m_pulseIndex = 0;
    }

    private void OnEnable()
    {
        // The graphics are shown again only if a finger still owns the stick.
        if (HasJoystickIndex())
        {
            ShowJoystick();
        }
    }

    private void OnDisable()
    {
        if (HasJoystickIndex())
        {
            HideJoystick();
        }
    }

    private void Update()
    {        
        // NOTE: EasyTouch's gesture paradigm resembles a statemachine with edge-triggered events.
        // This is moderately convenient for generating events like On_TouchStart and On_TouchDown,
        // but can be inconvenient at other times such as attempting to define condition for end of
        // joystick touch. This complication requires extra care with conditional logic.
        
        if (!enabled || !m_initialized)
        {
            return;
        }
        
        // A second finger makes the stick count as unused for the frame, which zeroes the axis and
        // fires the end event while the claimed finger is kept.
        bool isSingleTouch = EasyTouch.instance.TouchCount == 1;
        bool isJoystickUsed = isSingleTouch && HasJoystickIndex();
        
        // track previous frame state
        Vector2 prevJoystickAxis = new Vector2(m_joystickAxis.x, m_joystickAxis.y);

        // compute final axis
        if (isJoystickUsed)
        {
            float deadCoefficient = ComputeDeadCoefficient();
            // With deadZoneRadius 20 and areaZoneRadius 100, an offset of length 60 gives an axis
            // of length (60 - 20) / 80 = 0.5 in the offset's direction; lengths of 20 or less give
            // zero, and the clamped maximum of 100 gives 1.
            m_joystickAxis = new Vector2(m_joystickTouch.x * deadCoefficient, m_joystickTouch.y * deadCoefficient);
        }
        else
        {
            m_joystickAxis = Vector2.zero;
        }
        
        // determine show or hide joystick
        if (isJoystickUsed ) 
        {
            if (!m_isJoystickVisible)
            {
                ShowJoystick();
            }
        }
        else
        {
            if (m_isJoystickVisible)
            {
                HideJoystick();
            }
        }
        
        if (m_isJoystickVisible)
        {
            UpdateJoystickThumb();
        }
        
        // determine events
        if (isJoystickUsed
            && prevJoystickAxis == Vector2.zero 
            && m_joystickAxis != Vector2.zero)
        {
            // Start fires only when the axis leaves zero, and in that frame it comes before the
            // first move event.
            m_sendJoystickEndEvent = true;
            CreateEvent(MessageName.On_JoystickMoveStart);
        }

        if (isJoystickUsed
            && m_joystickAxis != Vector2.zero)
        { 
           // Move fires on every frame with a non-zero axis, not only when the axis changes.
           CreateEvent(MessageName.On_JoystickMove);
        }
        
        // End fires once, on the first frame the axis is back at zero, whether the finger lifted,
        // moved into the dead zone or another finger touched down.
        if (m_sendJoystickEndEvent
            && m_joystickAxis == Vector2.zero)
        {
            m_sendJoystickEndEvent = false;
            CreateEvent(MessageName.On_JoystickMoveEnd);
        }
    }
    
    // -------------------------------------------------------------------------
    
    private System.Collections.IEnumerator WaitForJoystickPanel()
    {
        // UIManager must start without the joystick panel ahead of UltraJoystick
        while (UIManager.instance == null)
        {
            // Polls every 0.1 seconds until the UI manager exists.
            yield return new WaitForSeconds(0.1f);
        }

        GameObject joystickPanel = UIManager.instance.joystickPanel;

        // reparent touch and thumb graphics
        Jallatro.Utils.UIUtil.AttachChild(joystickPanel, touchImage);
        // The touch and thumb graphics stay inactive until ShowJoystick runs.
        touchImage.SetActive(false);
        Jallatro.Utils.UIUtil.AttachChild(joystickPanel, thumbImage);
        thumbImage.SetActive(false);
        
        // create the pulse objects as children of the joystick panel
        m_pulseTweens = new LTDescr[maxPulses];
        m_pulseObjects = new GameObject[maxPulses];
        m_pulseIndex = 0;
        
        for (int pulseIndex = 0; pulseIndex < maxPulses; ++pulseIndex)
        {
            // Each pulse is a clone of pulseImage under the joystick panel; the template itself is
            // hidden afterwards and never animated.
            GameObject pulseClone = Instantiate(pulseImage) as GameObject;
            pulseClone.name = pulseImage.name + "_" + pulseIndex;
            pulseClone.SetActive(false);
            Jallatro.Utils.UIUtil.AttachChild(joystickPanel, pulseClone);
            m_pulseObjects[pulseIndex]  = pulseClone;
        }
        pulseImage.SetActive(false);

        // done initializing
        m_initialized = true;
    }

    private void CreateEvent(MessageName message)
    {
        // A new payload object is built for every event, so a listener may keep it.
        UltraJoystickMove move = new UltraJoystickMove();
        move.joystickName = gameObject.name;
        move.joystickAxis = m_joystickAxis;
        move.fingerIndex = m_joystickIndex;

        switch (message)
        {
            case MessageName.On_JoystickMoveStart:
                if (On_JoystickMoveStart != null)
                {
                    On_JoystickMoveStart(move);
                }
                break;

            case MessageName.On_JoystickMove:
                if (On_JoystickMove != null)
                {
                    On_JoystickMove(move);
                }
                break;

            case MessageName.On_JoystickMoveEnd:
                if (On_JoystickMoveEnd != null)
                {
                    On_JoystickMoveEnd(move);
                }
                break;
        }
    }

    private float ComputeDeadCoefficient()
    {
        // The offset length, floored at 0.1 so that a touch at the exact centre does not divide by
        // zero.
        float angle = Mathf.Max(m_joystickTouch.magnitude, 0.1f);
        // Dividing by the length as well lets the factor scale the raw offset, so the axis keeps
        // the offset's direction and gets length (length - deadZoneRadius) / (areaZoneRadius -
        // deadZoneRadius).
        float coefficient = Mathf.Max(angle - deadZoneRadius, 0.0f) / (areaZoneRadius - deadZoneRadius) / angle;

        return coefficient;
    }
    
    private bool HasJoystickIndex()
    {
        return m_joystickIndex != JOYSTICK_INDEX_DEFAULT;
    }

    private void ResetJoystick()
    {
        m_joystickCenter = Vector2.zero;
        m_joystickTouch = Vector2.zero;

        m_joystickIndex = JOYSTICK_INDEX_DEFAULT;
    }

    private void ShowJoystick()
    {
        touchImage.SetActive(true);
        // Both graphics start at the claimed centre; UpdateJoystickThumb then moves the thumb by
        // the clamped offset.
        touchImage.transform.localPosition = new Vector3(m_joystickCenter.x, m_joystickCenter.y, 0.0f);
        thumbImage.SetActive(true);
        thumbImage.transform.localPosition = new Vector3(m_joystickCenter.x, m_joystickCenter.y, 0.0f);

        m_isJoystickVisible = true;
    }

    private void HideJoystick()
    {
        if (touchImage != null)
        {
            touchImage.SetActive(false);
        }
        
        if (thumbImage != null)
        {
            thumbImage.SetActive(false);
        }
        
        m_isJoystickVisible = false;
    }

    private void UpdateJoystickThumb()
    {
        thumbImage.transform.localPosition = new Vector3(m_joystickCenter.x + m_joystickTouch.x, m_joystickCenter.y + m_joystickTouch.y, 0.0f);
    }

    // -------------------------------------------------------------------------
    
    public void TriggerPulse(Vector2 gesturePosition)
    {
        // Does nothing before WaitForJoystickPanel has built the pool.
        if (m_pulseObjects != null && m_pulseObjects[m_pulseIndex] != null)
        {
            GameObject pulseObject = m_pulseObjects[m_pulseIndex];
            
            // Reusing a slot first cancels the tween still running on it.
            ResetPulse(m_pulseIndex);

            // process position
            pulseObject.transform.localPosition = TransformScreenToPanel(gesturePosition);

            // process scale
            pulseObject.transform.localScale = new Vector3(pulseScaleFrom, pulseScaleFrom, 0.0f);
            Vector3 toScale = new Vector3(pulseScaleTo, pulseScaleTo, 0.0f);

            // start the pulse
            pulseObject.SetActive(true);
            // The slot index travels with the tween, so PulseComplete resets the right slot.
            object payload = m_pulseIndex;
            LTDescr tween = LeanTween.scale(pulseObject, toScale, pulseDuration).setEase(LeanTweenType.easeOutSine).setOnComplete(PulseComplete).setOnCompleteParam(payload).setUseEstimatedTime(true);
            m_pulseTweens[m_pulseIndex] = tween;
            m_pulseIndex += 1;

            if (m_pulseIndex >= maxPulses)
            {
                m_pulseIndex = 0;
            }
        }
    }

    private void PulseComplete(object payload)
    {
        ResetPulse((int)payload);
    }

    private void ResetPulse(int pulseIndex)
    {
        // A slot without a recorded tween is left as it is, including its object's active state.
        if (m_pulseTweens != null && m_pulseTweens[pulseIndex] != null)
        {
            m_pulseTweens[pulseIndex].cancel();
            m_pulseTweens[pulseIndex] = null;

            if (m_pulseObjects[pulseIndex] != null)
            {
                m_pulseObjects[pulseIndex].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Scales screen pixels to the UI root's size: with a root 1920 wide on a 960-pixel-wide
    /// screen, x = 480 becomes 960. Returns zero when no root is found.
    /// </summary>
    private Vector2 TransformScreenToPanel(Vector2 screenPos)
    {
        float x = 0.0f;
        float y = 0.0f;

        RectTransform joystickPanelRect = Jallatro.Utils.UIUtil.GetUIRoot();

        if (joystickPanelRect != null)
        {
            x = joystickPanelRect.rect.width * screenPos.x / Screen.width;
            y = joystickPanelRect.rect.height * screenPos.y / Screen.height;
        }
        
        return new Vector2(x, y);
    }

    // -------------------------------------------------------------------------
    
    private void On_TouchStart(Gesture gesture)
    {
        // Only respond to touches outside of any UI
        if (!HasJoystickIndex() && !Jallatro.Utils.UIUtil.DoesUIHaveFocus())
        {
            // Only the first touch while no finger is claimed sets the centre; later fingers are
            // ignored until that finger lifts.
            m_joystickCenter = TransformScreenToPanel(gesture.position);
            m_joystickIndex = gesture.fingerIndex;
        }
    }
    
    private void On_TouchDown(Gesture gesture)
    {
        if (HasJoystickIndex())
        {
            if (gesture.fingerIndex == m_joystickIndex)
            {
                // The offset is measured from the claimed centre, in panel units.
                Vector2 previousTouch = TransformScreenToPanel(gesture.position);

                // x, y
                m_joystickTouch = previousTouch - m_joystickCenter;

                // keep in bounds
                if ((m_joystickTouch / areaZoneRadius).sqrMagnitude > 1.0f)
                {
                    // An offset longer than areaZoneRadius is scaled back onto the circle: with
                    // radius 100, (120, 160), of length 200, becomes (60, 80).
                    m_joystickTouch.Normalize();
                    m_joystickTouch *= areaZoneRadius;
                }
            }
        }
    }

    private void On_TouchUp(Gesture gesture)
    {
        if (HasJoystickIndex())
        {
            if (gesture.fingerIndex == m_joystickIndex)
            {
                // Lifting the claimed finger clears its index and offset; Update then zeroes the
                // axis and fires the end event.
                ResetJoystick();
            }
        }
    }
}

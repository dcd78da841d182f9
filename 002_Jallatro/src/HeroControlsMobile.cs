/*
 * Mobile subclass that drives the base actions from an UltraJoystick and EasyTouch gestures.
 * Joystick motion moves and stops the hero, short fast swipes roll it, taps attack unless the UI
 * has focus, and two-finger pinches zoom the camera. The handlers are attached to static events in
 * Start, and only if the joystick was instantiated; OnDestroy detaches them. m_pinchActive is set
 * by two-finger touches and decides whether a swipe may roll.
 */
using UnityEngine;
using Jallatro.Helpers;
using Jallatro.Utils;

public class HeroControlsMobile : HeroControls {

    /// Mobile constants
    private const float ROLL_MAGNITUDE = 75.0f;
    private const float ROLL_ACTION_TIME = 0.2f;
    private const float PINCH_ZOOM_DIVISOR = 500.0f;

    // references
	private UltraJoystick m_joystick;

    // states
    private bool m_pinchActive;
    private bool m_swipeAllowed;

    #region Unity Events

    protected override void Awake() {
        base.Awake();
        m_joystick = UltraAssetManager.Instantiate("input/UltraJoystick").GetComponent<UltraJoystick>();
    }

	protected override void Start() {
        base.Start();

        if (m_joystick != null) {
		    // These are static events, so the subscriptions keep this instance referenced until
		    // OnDestroy removes them.
		    UltraJoystick.On_JoystickMove += OnJoystickMove;
            UltraJoystick.On_JoystickMoveEnd += OnJoystickMoveEnd;

            EasyTouch.On_SwipeStart += OnSwipeStart;
            EasyTouch.On_SwipeEnd += OnSwipeEnd;
            EasyTouch.On_SimpleTap += OnAnyTap;
            EasyTouch.On_DoubleTap += OnAnyTap;

            EasyTouch.On_TouchStart2Fingers += OnTouchStart2Fingers;
            EasyTouch.On_TouchUp2Fingers += OnTouchUp2Fingers;
            EasyTouch.On_PinchIn += OnPinchIn;
            EasyTouch.On_PinchOut += OnPinchOut;
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        UltraJoystick.On_JoystickMove -= OnJoystickMove;
        UltraJoystick.On_JoystickMoveEnd -= OnJoystickMoveEnd;

        EasyTouch.On_SwipeStart -= OnSwipeStart;
        EasyTouch.On_SwipeEnd -= OnSwipeEnd;
        EasyTouch.On_SimpleTap -= OnAnyTap;
        EasyTouch.On_DoubleTap -= OnAnyTap;

        EasyTouch.On_TouchStart2Fingers -= OnTouchStart2Fingers;
        EasyTouch.On_TouchUp2Fingers -= OnTouchUp2Fingers;
        EasyTouch.On_PinchIn -= OnPinchIn;
        EasyTouch.On_PinchOut -= OnPinchOut;

        m_joystick = null;
    }

    #endregion

    #region Event Handling

	private void OnJoystickMove(UltraJoystickMove move) {
        HeroMoveAlong(move.joystickAxis);
    }

    private void OnJoystickMoveEnd(UltraJoystickMove move) {
        HeroStop();
    }

	private void OnSwipeStart(Gesture gesture) {
        // Whether a swipe may roll is fixed when it starts, based on whether two fingers were down
        // at that moment.
        m_swipeAllowed = !m_pinchActive;
    }

    private void OnSwipeEnd(Gesture gesture) {
        // For example, a swipe of 120 units over 0.15 seconds rolls, but the same swipe over 0.3
        // seconds does nothing.
        if (m_swipeAllowed && gesture.actionTime < ROLL_ACTION_TIME && gesture.swipeLength > ROLL_MAGNITUDE) {
            HeroRollAlong(gesture.swipeVector);
        }
    }

    private void OnAnyTap(Gesture gesture) {
        // Taps over focused UI are ignored. The joystick pulse and the HUD tap hint appear only
        // when HeroAttack succeeded.
        if (!UIUtil.DoesUIHaveFocus()) {
            bool attackHit = HeroAttack();
            if (attackHit) {
                if (m_joystick != null) {
                    m_joystick.TriggerPulse(gesture.position);
                }

                if (HUDManager.instance != null) {
                    HUDManager.instance.RegisterTapAttackHintTap(gesture.position);
                }
            }
        }
    }

    private void OnTouchStart2Fingers(Gesture gesture) {
        m_pinchActive = true;
        // Halts any joystick-driven movement as soon as a second finger lands.
        HeroStop();
    }

    private void OnTouchUp2Fingers(Gesture gesture) {
        m_pinchActive = false;
    }

    private void OnPinchIn(Gesture gesture) {
        if (m_pinchActive && snCamera != null) {
            float value = CalculateZoomDelta(gesture);
            snCamera.NotifyZoom(value);
        }
    }

    private void OnPinchOut(Gesture gesture) {
        if (m_pinchActive && snCamera != null) {
            // Negated so that pinching in and pinching out send zoom deltas of opposite sign.
            float value = CalculateZoomDelta(gesture) * -1.0f;
            snCamera.NotifyZoom(value);
        }
    }

    #endregion

    #region Convenience Methods

    /// <summary>
    /// Pinch speed scaled down. For example, deltaPinch 10 over deltaTime 0.02 gives 10 / 0.02 /
    /// 500 = 1.0. A non-positive delta or time returns 0, which also avoids dividing by zero.
    /// </summary>
    private float CalculateZoomDelta(Gesture gesture) {
        float deltaValue = 0;

        if (gesture.deltaPinch > 0 && gesture.deltaTime > 0) {
            deltaValue = gesture.deltaPinch / gesture.deltaTime / PINCH_ZOOM_DIVISOR;
        }

        return deltaValue;
    }

    #endregion
}

// Stand-in for Hedgehog Team's EasyTouch / EasyJoystick: plain state. There is no device here: only the host's finger
// (Press, Drag, Release, Tap; a test standing in for the player; held still, a long press) and its two fingers' pinch
// (Press, Drag and Release of two positions) raise the touch, swipe, long tap and pinch events; EasyJoystick's never are.
// A held finger's events (On_TouchDown, the long press) come with the frames of the scene's EasyTouch object;
// EasyTouch.instance creates the "EasyTouch" object when none is in the scene.
using System;
using UnityEngine;

public class Gesture
{
    public int fingerIndex;
    public Vector2 position;
    public Vector2 startPosition;
    public Vector2 deltaPosition;
    public Vector2 swipeVector;
    public float swipeLength;
    public float actionTime;
    public float deltaTime;
    public float deltaPinch;
    public GameObject pickObject;
}

public class EasyTouch : MonoBehaviour
{
    public static event Action<Gesture> On_TouchStart, On_TouchDown, On_TouchUp, On_SimpleTap, On_DoubleTap, On_LongTapStart, On_LongTap;
    public static event Action<Gesture> On_SwipeStart, On_Swipe, On_SwipeEnd, On_PinchIn, On_PinchOut, On_PinchEnd;
    public static event Action<Gesture> On_TouchStart2Fingers, On_TouchUp2Fingers, On_SwipeStart2Fingers, On_Swipe2Fingers, On_SwipeEnd2Fingers;

    static EasyTouch current;

    public float longTapTime = 1f;

    public static EasyTouch instance
    {
        get
        {
            if (current == null) current = new GameObject("EasyTouch").AddComponent<EasyTouch>();
            return current;
        }
    }

    static Gesture s_finger, s_second;   // the host's finger; the second one while two are down
    static float s_pressTime;
    static bool s_swiping, s_pinching, s_longTap;

    public int TouchCount { get { return s_finger == null ? 0 : s_second == null ? 1 : 2; } }

    // The host's finger: down at a screen position (On_TouchStart, then On_TouchDown each frame while held), moved (the
    // first move starts a swipe, On_SwipeStart; each move is On_Swipe), lifted (On_SwipeEnd after a swipe, then
    // On_TouchUp); a tap (On_SimpleTap). A swipe's gesture holds its vector and length from the start position, the time
    // since the press and the last move's delta. Held without moving for longTapTime, it long-presses: On_LongTapStart, then
    // On_LongTap each frame until it moves or lifts.
    public static void Press(Vector2 position)
    {
        s_finger = new Gesture { position = position, startPosition = position };
        s_pressTime = Time.time;
        On_TouchStart?.Invoke(s_finger);
    }

    public static void Drag(Vector2 position)
    {
        s_finger.deltaPosition = position - s_finger.position;
        s_finger.position = position;
        s_longTap = false;
        Swiped(s_finger);
        if (!s_swiping) { s_swiping = true; On_SwipeStart?.Invoke(s_finger); }
        On_Swipe?.Invoke(s_finger);
    }

    public static void Release()
    {
        if (s_second != null) { ReleaseTwo(); return; }
        var finger = s_finger;
        s_finger = null;
        s_longTap = false;
        if (s_swiping) { s_swiping = false; Swiped(finger); On_SwipeEnd?.Invoke(finger); }
        On_TouchUp?.Invoke(finger);
    }

    public static void Tap(Vector2 position) { On_SimpleTap?.Invoke(new Gesture { position = position, startPosition = position }); }

    static void Swiped(Gesture finger)
    {
        finger.swipeVector = finger.position - finger.startPosition;
        finger.swipeLength = finger.swipeVector.magnitude;
        finger.actionTime = Time.time - s_pressTime;
    }

    // The host's two fingers: down (On_TouchStart2Fingers), moved closer (On_PinchIn) or apart (On_PinchOut), the gesture's
    // deltaPinch the change of their distance and deltaTime the frame's, lifted (On_PinchEnd after a pinch, then
    // On_TouchUp2Fingers). The two fingers' gesture is at their middle.
    public static void Press(Vector2 position, Vector2 second)
    {
        s_finger = new Gesture { position = position, startPosition = position };
        s_second = new Gesture { position = second, startPosition = second };
        s_pressTime = Time.time;
        On_TouchStart2Fingers?.Invoke(TwoFingers(0f));
    }

    public static void Drag(Vector2 position, Vector2 second)
    {
        float before = Vector2.Distance(s_finger.position, s_second.position);
        s_finger.position = position;
        s_second.position = second;
        float pinch = Vector2.Distance(position, second) - before;
        if (pinch == 0f) return;
        s_pinching = true;
        if (pinch < 0f) On_PinchIn?.Invoke(TwoFingers(-pinch));
        else On_PinchOut?.Invoke(TwoFingers(pinch));
    }

    static void ReleaseTwo()
    {
        var gesture = TwoFingers(0f);
        s_finger = s_second = null;
        if (s_pinching) { s_pinching = false; On_PinchEnd?.Invoke(gesture); }
        On_TouchUp2Fingers?.Invoke(gesture);
    }

    static Gesture TwoFingers(float deltaPinch)
    {
        return new Gesture { position = (s_finger.position + s_second.position) / 2f, startPosition = (s_finger.startPosition + s_second.startPosition) / 2f,
            deltaPinch = deltaPinch, deltaTime = Time.deltaTime, actionTime = Time.time - s_pressTime };
    }

    // A fresh engine (Engine.Reset) drops the handlers of the objects it discarded without OnDestroy.
    internal static void Clear()
    {
        s_finger = s_second = null;
        s_swiping = s_pinching = s_longTap = false;
        On_TouchStart = On_TouchDown = On_TouchUp = On_SimpleTap = On_DoubleTap = On_LongTapStart = On_LongTap = null;
        On_SwipeStart = On_Swipe = On_SwipeEnd = On_PinchIn = On_PinchOut = On_PinchEnd = null;
        On_TouchStart2Fingers = On_TouchUp2Fingers = On_SwipeStart2Fingers = On_Swipe2Fingers = On_SwipeEnd2Fingers = null;
    }

    void Update()
    {
        if (s_finger == null) return;
        if (TouchCount == 1 && !s_swiping && !s_longTap && Time.time - s_pressTime >= longTapTime) { s_longTap = true; On_LongTapStart?.Invoke(s_finger); }
        if (s_longTap) On_LongTap?.Invoke(s_finger);
        On_TouchDown?.Invoke(s_finger);
    }

    void Awake()
    {
        if (current == null) current = this;
    }
}

public class MovingJoystick
{
    public Vector2 joystickAxis;
    public Vector2 joystickValue;
}

public class EasyJoystick : MonoBehaviour
{
    public delegate void JoystickMoveHandler(MovingJoystick move);
    public delegate void JoystickMoveEndHandler(MovingJoystick move);

    public static event JoystickMoveHandler On_JoystickMove;
    public static event JoystickMoveEndHandler On_JoystickMoveEnd;
}

public static class VirtualScreen
{
    public static void ComputeVirtualScreen() { }
}

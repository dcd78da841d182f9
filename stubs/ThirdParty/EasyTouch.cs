// Stand-in for Hedgehog Team's EasyTouch / EasyJoystick: plain state. There is no device here: only the host's one finger
// (Press, Drag, Release, Tap; a test standing in for the player) raises the touch events; EasyJoystick's never are.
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

    static Gesture s_finger;

    public int TouchCount { get { return s_finger != null ? 1 : 0; } }

    // The host's finger: down at a screen position (On_TouchStart, then On_TouchDown each frame while held), moved, lifted
    // (On_TouchUp); a tap (On_SimpleTap).
    public static void Press(Vector2 position) { s_finger = new Gesture { position = position, startPosition = position }; On_TouchStart?.Invoke(s_finger); }
    public static void Drag(Vector2 position) { s_finger.deltaPosition = position - s_finger.position; s_finger.position = position; }
    public static void Release() { var finger = s_finger; s_finger = null; On_TouchUp?.Invoke(finger); }
    public static void Tap(Vector2 position) { On_SimpleTap?.Invoke(new Gesture { position = position, startPosition = position }); }

    // A fresh engine (Engine.Reset) drops the handlers of the objects it discarded without OnDestroy.
    internal static void Clear()
    {
        s_finger = null;
        On_TouchStart = On_TouchDown = On_TouchUp = On_SimpleTap = On_DoubleTap = On_LongTapStart = On_LongTap = null;
        On_SwipeStart = On_Swipe = On_SwipeEnd = On_PinchIn = On_PinchOut = On_PinchEnd = null;
        On_TouchStart2Fingers = On_TouchUp2Fingers = On_SwipeStart2Fingers = On_Swipe2Fingers = On_SwipeEnd2Fingers = null;
    }

    void Update()
    {
        if (s_finger != null) On_TouchDown?.Invoke(s_finger);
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

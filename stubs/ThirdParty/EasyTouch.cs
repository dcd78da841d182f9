// Stand-in for Hedgehog Team's EasyTouch / EasyJoystick: plain state. No touch ever happens here, so the gesture and
// joystick events exist but are never raised; EasyTouch.instance creates the "EasyTouch" object when none is in the scene.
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

    public int TouchCount { get { return 0; } }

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

// Stand-in for the Unity engine: the plain enums the game uses (Unity's numbers, only the members the game names).
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Space = 32, Escape = 27,
        Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53,
        LeftBracket = 91, RightBracket = 93,
        E = 101, F = 102, M = 109, N = 110, P = 112, Q = 113, R = 114, S = 115, T = 116, W = 119, Y = 121,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftShift = 304, Joystick1Button7 = 357,
    }

    public enum TouchPhase { Moved = 1, Ended = 3, Canceled = 4 }
    public enum Space { World = 0, Self = 1 }
    public enum TextAnchor { UpperLeft = 0, MiddleLeft = 3, MiddleRight = 5 }
    public enum ThreadPriority { Low = 0 }
    public enum CursorMode { Auto = 0 }
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0 }
}

// Stand-in for the Unity engine: Input, Touch and Cursor. There is no device here: no key, button, axis or touch
// is ever down, the mouse stays at (0,0,0) and the cursor image is only kept. The host may release a key
// (Input.ReleaseKey): GetKeyUp answers true for it during the next frame; so too a mouse button
// (Input.ReleaseMouseButton): GetMouseButtonUp.
using System;

namespace UnityEngine
{
    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        static readonly Touch[] s_touches = new Touch[0];

        public static bool GetKeyDown(KeyCode key) => false;
        static KeyCode s_released;
        static int s_releaseFrame = -1;
        public static void ReleaseKey(KeyCode key) { s_released = key; s_releaseFrame = Time.frameCount + 1; }
        static int s_releasedButton, s_buttonReleaseFrame = -1;
        public static void ReleaseMouseButton(int button) { s_releasedButton = button; s_buttonReleaseFrame = Time.frameCount + 1; }
        internal static void ResetKeys() => s_releaseFrame = s_buttonReleaseFrame = -1;
        public static bool GetKeyUp(KeyCode key) => key == s_released && Time.frameCount == s_releaseFrame;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => button == s_releasedButton && Time.frameCount == s_buttonReleaseFrame;
        public static float GetAxis(string axisName) => 0f;
        public static Vector3 mousePosition => Vector3.zero;
        public static int touchCount => s_touches.Length;
        public static Touch[] touches => (Touch[])s_touches.Clone();

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_touches.Length) throw new ArgumentException("Index out of bounds.");
            return s_touches[index];
        }
    }

    public static class Cursor
    {
        static Texture2D s_texture;
        static Vector2 s_hotspot;
        static CursorMode s_mode;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            s_texture = texture; s_hotspot = hotspot; s_mode = cursorMode;
        }
    }
}

// Stand-in for Unity's UnityEngine.Input (mouse, keys, device orientation, acceleration) with KeyCode, AccelerationEvent and
// DeviceOrientation. Stand-in only: PressKey, SetMousePosition and SetMouseButton let a test or the start drive the
// input; a change shows from the next EngineLoop.Step. The phone is held landscape, turned left.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Escape = 27 }

    public enum DeviceOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }

    // No acceleration event ever happens here (accelerationEventCount is 0).
    public struct AccelerationEvent
    {
        public Vector3 acceleration { get { return Vector3.zero; } }
    }

    public static class Input
    {
        static HashSet<KeyCode> s_ToPress = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly bool[] s_Target = new bool[3], s_Held = new bool[3], s_Prev = new bool[3];
        static Vector3 s_Mouse;

        /// Stand-in only: taps a key: it is down in the next frame and GetKeyUp reports it in the frame after.
        public static void PressKey(KeyCode key) { lock (s_ToPress) s_ToPress.Add(key); }
        /// Stand-in only: moves the mouse (screen pixels, origin bottom-left).
        public static void SetMousePosition(Vector3 position) { s_Mouse = position; }
        /// Stand-in only: holds or releases a mouse button from the next frame.
        public static void SetMouseButton(int button, bool down) { s_Target[button] = down; }

        internal static void BeginFrame()
        {
            s_Up = s_Down;
            lock (s_ToPress) { s_Down = s_ToPress; s_ToPress = new HashSet<KeyCode>(); }
            for (int i = 0; i < 3; i++) { s_Prev[i] = s_Held[i]; s_Held[i] = s_Target[i]; }
        }
        internal static void ResetState()
        {
            s_ToPress = new HashSet<KeyCode>(); s_Down = new HashSet<KeyCode>(); s_Up = new HashSet<KeyCode>();
            for (int i = 0; i < 3; i++) s_Target[i] = s_Held[i] = s_Prev[i] = false;
            s_Mouse = Vector3.zero;
        }

        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static Vector3 mousePosition { get { return s_Mouse; } }
        public static bool GetMouseButton(int button) { return s_Held[button]; }
        public static bool GetMouseButtonDown(int button) { return s_Held[button] && !s_Prev[button]; }
        public static bool GetMouseButtonUp(int button) { return !s_Held[button] && s_Prev[button]; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.LandscapeLeft; } }
        public static int accelerationEventCount { get { return 0; } }
        public static AccelerationEvent GetAccelerationEvent(int index) { throw new System.IndexOutOfRangeException("no acceleration events"); }
    }
}

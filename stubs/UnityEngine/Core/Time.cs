// Stand-in for Unity's UnityEngine.Time. The clock is the engine loop's: each EngineLoop.Step advances it by a fixed step,
// so realtimeSinceStartup is loop time too (equal to wall time when the loop is paced in real time).
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time, s_Unscaled, s_Delta, s_UnscaledDelta;
        internal static int s_Frame;
        static float s_Scale = 1f;

        public static float deltaTime { get { return s_Delta; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }
        public static float smoothDeltaTime { get { return s_Delta; } }
        public static float time { get { return s_Time; } }
        public static float unscaledTime { get { return s_Unscaled; } }
        public static float realtimeSinceStartup { get { return s_Unscaled; } }
        public static float timeSinceLevelLoad { get { return s_Time; } }
        public static int frameCount { get { return s_Frame; } }
        public static float fixedDeltaTime { get { return EngineLoop.FrameTime; } set { } }
        public static float timeScale { get { return s_Scale; } set { s_Scale = value < 0 ? 0 : value; } }

        internal static void Advance(float step)
        {
            s_Frame++;
            s_UnscaledDelta = step;
            s_Delta = step * s_Scale;
            s_Unscaled += step;
            s_Time += s_Delta;
        }
        internal static void ResetClock() { s_Time = s_Unscaled = s_Delta = s_UnscaledDelta = 0f; s_Frame = 0; s_Scale = 1f; }
    }
}

// Stand-in for Unity's UnityEngine.Time. The clock is the engine loop's: each EngineLoop.Step advances it by a fixed step,
// so realtimeSinceStartup is loop time too (equal to wall time when the loop is paced in real time). The time scale is 1.
namespace UnityEngine
{
    public static class Time
    {
        static float s_Time, s_Delta;
        static int s_Frame;

        public static float deltaTime { get { return s_Delta; } }
        public static float unscaledDeltaTime { get { return s_Delta; } }
        public static float time { get { return s_Time; } }
        public static float realtimeSinceStartup { get { return s_Time; } }
        public static int frameCount { get { return s_Frame; } }

        internal static void Advance(float step)
        {
            s_Frame++;
            s_Delta = step;
            s_Time += step;
        }
        internal static void ResetClock() { s_Time = s_Delta = 0f; s_Frame = 0; }
    }
}

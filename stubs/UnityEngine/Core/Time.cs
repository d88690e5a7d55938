// Stand-in for the Unity engine: Time. EngineHost.Step advances the frame count, time and
// deltaTime; realtimeSinceStartup is the wall clock since start (or since EngineHost.Reset).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static Stopwatch s_Clock = Stopwatch.StartNew();

        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static int frameCount { get; internal set; }

        public static float realtimeSinceStartup
        {
            get { return (float)s_Clock.Elapsed.TotalSeconds; }
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
            s_Clock = Stopwatch.StartNew();
        }
    }
}

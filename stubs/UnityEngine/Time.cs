// Stand-in for the Unity engine (not the engine): Time, read from the player's clock.
namespace UnityEngine
{
    public static class Time
    {
        private static double s_FrameStart;

        internal static int frameCount { get; private set; }

        public static float unscaledTime => (float)s_FrameStart;

        public static float realtimeSinceStartup => (float)StandIn.Player.Now;

        internal static void BeginFrame(double now)
        {
            s_FrameStart = now;
            frameCount++;
        }
    }
}

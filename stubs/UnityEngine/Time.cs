// Stand-in for the Unity engine (not the engine): Time, read from the player's clock.
namespace UnityEngine
{
    public static class Time
    {
        private static double s_FrameStart;

        public static int frameCount { get; private set; }

        public static float time => (float)s_FrameStart;

        public static float unscaledTime => (float)s_FrameStart;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime => deltaTime;

        public static float realtimeSinceStartup => (float)StandIn.Player.Now;

        internal static void BeginFrame(double now)
        {
            deltaTime = frameCount == 0 ? 0f : (float)(now - s_FrameStart);
            s_FrameStart = now;
            frameCount++;
        }
    }
}


/*
 * Prefixes each log message with a colored "[ResFactory]" tag and sends it to the Unity console.
 * Warnings go through Debug.Log rather than Debug.LogWarning, so only the color marks them, and
 * errors go through Debug.LogError.
 */
namespace GarreLor
{
    internal static class MyDebug
    {
        private const string ComponentName = "[ResFactory]";

        public static void Log(string log, LogType logType = LogType.None)
        {
            switch (logType)
            {
                case LogType.None:
                    log = "<color=white>[ResFactory] :</color> [" + log + "]";
                    UnityEngine.Debug.Log(log);
                    break;
                case LogType.Warning:
                    log = "<color=yellow>[ResFactory] :</color> [" + log + "]";
                    UnityEngine.Debug.Log(log);
                    break;
                case LogType.Error:
                    log = "<color=red>[ResFactory] :</color> [" + log + "]";
                    UnityEngine.Debug.LogError(log);
                    break;
                default:
                    // An undefined LogType value throws instead of being logged.
                    throw new System.ArgumentOutOfRangeException(nameof(logType), logType, null);
            }
        }
    }
}

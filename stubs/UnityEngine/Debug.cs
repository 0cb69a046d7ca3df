// Stand-in for the Unity engine (not the engine): Debug, printed to the console.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Logs go to standard output; warnings, errors and exceptions to standard error, prefixed by
    /// level, under one lock.
    /// </summary>
    public static class Debug
    {
        private static readonly object s_Lock = new object();

        private static void Write(string level, object message)
        {
            lock (s_Lock)
            {
                if (level == null)
                    Console.Out.WriteLine(message);
                else
                    Console.Error.WriteLine(level + ": " + message);
            }
        }

        public static void Log(object message) => Write(null, message);

        public static void LogWarning(object message) => Write("Warning", message);

        public static void LogError(object message) => Write("Error", message);

        public static void LogException(Exception exception) => Write("Exception", exception);

        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));

        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }
}

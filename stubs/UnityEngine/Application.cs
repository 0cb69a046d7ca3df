// Stand-in for the Unity engine (not the engine): Application. Its folders come from a setting:
// the environment variables UNITY_DATA_PATH, UNITY_PERSISTENT_DATA_PATH and UNITY_TEMPORARY_CACHE_PATH,
// else folders beside the running program. The platform is this machine's.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        private static string Setting(string variable, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(variable);
            return Path.GetFullPath(string.IsNullOrEmpty(value) ? Path.Combine(AppContext.BaseDirectory, fallback) : value);
        }

        /// <summary>The player's data folder (Player_Data beside the program).</summary>
        public static string dataPath { get; } = Setting("UNITY_DATA_PATH", "Player_Data");

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static string persistentDataPath { get; } = Setting("UNITY_PERSISTENT_DATA_PATH", "PersistentData");

        public static string temporaryCachePath { get; } = Setting("UNITY_TEMPORARY_CACHE_PATH", "TemporaryCache");

        /// <summary>The engine version whose API the code is written against (isHttpError and isNetworkError).</summary>
        public static string unityVersion => "2019.4.40f1";

        /// <summary>A built player is running: never the editor.</summary>
        public static bool isPlaying => true;

        public static RuntimePlatform platform { get; } =
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        PS4 = 25
    }
}

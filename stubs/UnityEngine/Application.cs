// Stand-in for the Unity engine (not the engine): Application. Its folders come from a setting:
// the environment variables UNITY_DATA_PATH and UNITY_PERSISTENT_DATA_PATH, else folders beside the
// running program. A host may also set them.
using System;
using System.IO;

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
        public static string dataPath { get; set; } = Setting("UNITY_DATA_PATH", "Player_Data");

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static string persistentDataPath { get; set; } = Setting("UNITY_PERSISTENT_DATA_PATH", "PersistentData");
    }
}

// Test helpers: the stand-in's player driven from the test thread, and a temporary folder.
using System;
using System.IO;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class TestPlayer
    {
        /// <summary>
        /// Makes the test's thread the player's main thread: a test calls it before it starts async work,
        /// since xunit runs each test with a SynchronizationContext of its own.
        /// </summary>
        public static void Start() => Player.Start();

        public static void RunUntil(Func<bool> condition, double seconds = 20)
        {
            Player.Start();
            Assert.True(Player.RunUntil(condition, seconds), "timed out");
        }

        public static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

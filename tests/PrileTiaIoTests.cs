/*
 * Checks that an AssetBundleLoader, run as a coroutine, reports its outcome through the callback
 * it is given. A bundle file written to a temp folder arrives with done true and the file's name.
 * A path that does not exist arrives with done false. TestPlayer.Start has to run first so that
 * AssetBundleLoader.Callback is set.
 */
using System;
using System.Collections;
using System.IO;
using PrileTia.Io;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PrileTiaIoTests
    {
        /// <summary>
        /// An empty component whose only job is to give the test a MonoBehaviour to call
        /// StartCoroutine on.
        /// </summary>
        private class Host : MonoBehaviour { }

        [Fact]
        public void SendRequestHandsLoadedBundleOrFailureToCallback()
        {
            var path = Path.Combine(TestPlayer.TempDir(), "cube.bundle");
            File.WriteAllText(path, "UnityFS\nCube\n");
            TestPlayer.Start(); // runs the init-on-load method that sets AssetBundleLoader.Callback
            Assert.NotNull(AssetBundleLoader.Callback);

            AssetBundle loaded = null;
            bool? done = null;
            IEnumerator OnLoaded(bool isDone, AssetBundle bundle)
            {
                done = isDone;
                loaded = bundle;
                yield break;
            }
            var host = new GameObject("host").AddComponent<Host>();
            host.StartCoroutine(new AssetBundleLoader(Guid.NewGuid().ToString(), path).SendRequest(OnLoaded));
            TestPlayer.RunUntil(() => done != null);
            Assert.True(done);
            Assert.Equal("cube.bundle", loaded.name);

            // Resetting to null makes the next RunUntil wait for the second callback instead of
            // passing at once on the first one's true.
            done = null;
            host.StartCoroutine(new AssetBundleLoader(Guid.NewGuid().ToString(), path + ".missing").SendRequest(OnLoaded));
            TestPlayer.RunUntil(() => done != null);
            Assert.False(done);
            UnityEngine.Object.Destroy(host.gameObject);
        }
    }
}

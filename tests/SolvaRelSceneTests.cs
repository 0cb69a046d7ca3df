/*
 * Drives the getting-started scene as a user would click through it. Two thumbnail resources are
 * registered and the scene is opened with their ids. For each of three get and load button pairs,
 * the test clicks get and then load, waits for each timing label, checks the image sizes, and
 * clears the images.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The scenes that the Player builds, run as a user clicks through them.</summary>
    public class SolvaRelSceneTests
    {
        [Fact]
        public void GettingStartedGetsAndLoadsThumbnailsEachWay()
        {
            var ids = new[] { "c0000001-0000-4000-8000-000000000001", "c0000001-0000-4000-8000-000000000002" };
            TestServer.AddResource(ids[0], null, ("thumb", "t.png", TestServer.Png(6, 2)));
            TestServer.AddResource(ids[1], null, ("thumb", "t.png", TestServer.Png(3, 9)));
            TestPlayer.Start();
            PlayerHost.Scenes.All["SolvaRelGettingStarted"](ids);
            Player.RunUntil(() => true); // one frame: Start wires the buttons
            var root = SceneManager.GetActiveScene().GetRootGameObjects().Single(o => o.name == "SolvaRelGettingStarted");
            var images = root.transform.GetComponentsInChildren<RawImage>();
            string Time(string text) => root.transform.GetComponentsInChildren<Text>().Single(t => t.name == text).text;
            // Gives each RawImage's size as width x height, or null where it has no texture.
            string[] Sizes() => images.Select(i => i.texture ? $"{i.texture.width}x{i.texture.height}" : null).ToArray();

            foreach (var (get, load) in new[] { ("SeqGet", "SeqLoad"), ("ConGet", "ConLoad"), ("CachingGet", "CachingLoad") })
            {
                Player.Click(get);
                // The label named txt plus the button name starts with the text 耗时 once that
                // button's work is done.
                TestPlayer.RunUntil(() => Time("txt" + get).StartsWith("耗时"));
                Player.Click(load);
                TestPlayer.RunUntil(() => Time("txt" + load).StartsWith("耗时"));
                // Four images but only two ids, so the last two stay empty after every mode.
                Assert.Equal(new[] { "6x2", "3x9", null, null }, Sizes());
                Player.Click("CleanImages");
                TestPlayer.RunUntil(() => images.All(i => i.texture == null));
            }
            // Removes the scene's root so that later tests start without it.
            Object.Destroy(root);
        }
    }
}

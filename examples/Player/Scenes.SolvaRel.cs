// The SolvaRel scenes, built as their Unity scenes would hold them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SolvaRel.Config;
using SolvaRel.Tests;
using UnityEngine;
using UnityEngine.UI;

namespace PlayerHost
{
    public static partial class Scenes
    {
        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

        /// <summary>
        /// The getting-started scene: buttons that get and load thumbnails sequentially, concurrently
        /// and from the cache, a text for each with its time, and the images that show the textures.
        /// Its image ids are the arguments, or the sample data's images.
        /// </summary>
        private static Func<string, bool> SolvaRelGettingStartedScene(string[] args)
        {
            var root = new GameObject("SolvaRelGettingStarted");
            for (var i = 0; i < 4; i++)
                Child<RawImage>(root, "Image" + i);
            var scene = root.AddComponent<SolvaRelGettingStarted>();
            scene.imageIds = args.Length > 0 ? args : new[]
            {
                "a8ff61d3-e82e-430a-bed4-7780828dc4cb", "7247e4e2-6c0b-4482-a537-0d4c987fc2d0",
                "e3d7f3e9-bc29-4e5a-8642-9ac9775f771b", "6cb075d1-b0d3-47b6-a424-330b11443c67"
            };
            Text Label(string name) => Child<Text>(root, name);
            scene.btnSeqGet = Child<Button>(root, "SeqGet");
            scene.txtSeqGet = Label("txtSeqGet");
            scene.btnSeqLoad = Child<Button>(root, "SeqLoad");
            scene.txtSeqLoad = Label("txtSeqLoad");
            scene.btnConGet = Child<Button>(root, "ConGet");
            scene.txtConGet = Label("txtConGet");
            scene.btnConLoad = Child<Button>(root, "ConLoad");
            scene.txtConLoad = Label("txtConLoad");
            scene.btnCachingGet = Child<Button>(root, "CachingGet");
            scene.txtCachingGet = Label("txtCachingGet");
            scene.btnCachingLoad = Child<Button>(root, "CachingLoad");
            scene.txtCachingLoad = Label("txtCachingLoad");
            scene.btnCleanImages = Child<Button>(root, "CleanImages");
            return null;
        }

        /// <summary>
        /// A GameObject named after the behaviour, holding it with the fields that the scene sets. Its
        /// input is the behaviour's context-menu actions (by name), which call the method as the editor's menu would.
        /// </summary>
        private static Func<string, bool> Scene<T>(Action<T> fields = null) where T : MonoBehaviour
        {
            var behaviour = new GameObject(typeof(T).Name).AddComponent<T>();
            fields?.Invoke(behaviour);
            var menu = typeof(T).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SelectMany(m => m.GetCustomAttributes<ContextMenuAttribute>().Select(a => (a.menuItem, m)))
                .ToDictionary(item => item.menuItem, item => item.m);
            if (menu.Count == 0)
                return null;
            return line =>
            {
                if (!menu.TryGetValue(line, out var method))
                    return false;
                method.Invoke(behaviour, null);
                return true;
            };
        }

        /// <summary>The URL of the default thumbnail, which the web-request scenes download: the argument, else on the file host.</summary>
        private static string FileUrl(string[] args) =>
            args.Length > 0 ? args[0] : new Uri(EnvConfig.ReleaseCSHost, "/v0.1/static/edu_product/esp/resources/default_thumb/others.png").AbsoluteUri;

        /// <summary>Loads the scene bundle in StreamingAssets: [useUnityLoad] [assetName].</summary>
        private static Func<string, bool> LoadSceneTestsScene(string[] args) => Scene<LoadSceneTests>(scene =>
        {
            if (args.Length > 0)
                scene.useUnityLoad = bool.Parse(args[0]);
            if (args.Length > 1)
                scene.assetName = args[1];
        });

        /// <summary>
        /// The triangle influences of a position: [x y z]. The editor validates the behaviour when the scene
        /// loads and whenever the position is edited; here a typed line "x y z" edits it.
        /// </summary>
        private static Func<string, bool> TriangleTestsScene(string[] args)
        {
            var scene = new GameObject("TriangleTests").AddComponent<TriangleTests>();
            var onValidate = typeof(TriangleTests).GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic);
            bool Edit(string[] xyz)
            {
                var v = new float[3];
                if (xyz.Length != 3 || !xyz.Select((s, i) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])).All(ok => ok))
                    return false;
                scene.position = new Vector3(v[0], v[1], v[2]);
                onValidate.Invoke(scene, null);
                return true;
            }
            if (!Edit(args))
                onValidate.Invoke(scene, null);
            return line => Edit(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }
    }
}

// The SolvaRel scenes, built as their Unity scenes would hold them.
using System;
using System.Collections.Generic;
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
    }
}

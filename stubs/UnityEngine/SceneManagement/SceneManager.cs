// Stand-in for the Unity engine (not the engine): SceneManager and Scene. The player starts in one
// empty scene, "Untitled". Other scenes come from the scene paths of the loaded asset bundles, found by
// path or by file name. A scene holds the GameObjects created while it is active and those moved or
// merged into it; a scene from a bundle starts empty, since the bundle names its scenes only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public string name => SceneManager.Find(m_Handle)?.Name;

        public bool isLoaded => SceneManager.Find(m_Handle) != null;

        public int rootCount => GetRootGameObjects().Length;

        public bool IsValid() => isLoaded;

        public GameObject[] GetRootGameObjects()
        {
            var handle = m_Handle;
            return StandIn.Player.Objects.Where(o => o.m_Scene == handle && o.transform.parent == null && !o.m_DontDestroyOnLoad).ToArray();
        }

        public bool Equals(Scene other) => m_Handle == other.m_Handle;

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;

        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class Loaded
        {
            public int Handle;
            public string Name;
            public string Path;
        }

        private static readonly List<Loaded> s_Scenes = new List<Loaded>();
        private static int s_NextHandle;
        private static int s_Active;

        internal static Loaded Find(int handle) => s_Scenes.FirstOrDefault(s => s.Handle == handle);

        internal static int ActiveHandle
        {
            get
            {
                if (s_Scenes.Count == 0)
                    s_Active = Add("Untitled", string.Empty).m_Handle;
                return s_Active;
            }
        }

        private static Scene Add(string name, string path)
        {
            var scene = new Loaded { Handle = ++s_NextHandle, Name = name, Path = path };
            s_Scenes.Add(scene);
            return new Scene(scene.Handle);
        }

        public static int sceneCount => Math.Max(1, s_Scenes.Count);

        public static Scene GetActiveScene() => new Scene(ActiveHandle);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
                throw new ArgumentException("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active");
            s_Active = scene.m_Handle;
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            var _ = ActiveHandle;
            if (index < 0 || index >= s_Scenes.Count)
                throw new ArgumentException("Invalid scene index: " + index);
            return new Scene(s_Scenes[index].Handle);
        }

        public static Scene GetSceneByName(string name)
        {
            var _ = ActiveHandle;
            var scene = s_Scenes.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(s.Path, name, StringComparison.OrdinalIgnoreCase));
            return new Scene(scene?.Handle ?? 0);
        }

        public static Scene CreateScene(string sceneName)
        {
            if (GetSceneByName(sceneName).IsValid())
                throw new ArgumentException($"Scene with name \"{sceneName}\" already exists.");
            return Add(sceneName, string.Empty);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);

        /// <summary>Loads on the next frame, as Unity does, from the bundle still loaded then; null when no
        /// loaded bundle has the scene.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (FindScene(sceneName) == null)
                return null;
            var operation = new AsyncOperation();
            StandIn.Player.Post(() =>
            {
                Load(sceneName, mode);
                operation.SetDone();
            });
            return operation;
        }

        private static string FindScene(string sceneName)
        {
            var path = AssetBundle.FindScene(sceneName);
            if (path == null)
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return path;
        }

        private static void Load(string sceneName, LoadSceneMode mode)
        {
            var path = FindScene(sceneName);
            if (path == null)
                return;
            var others = mode == LoadSceneMode.Single ? s_Scenes.ToArray() : Array.Empty<Loaded>();
            var scene = Add(System.IO.Path.GetFileNameWithoutExtension(path), path);
            foreach (var other in others)
                Unload(new Scene(other.Handle));
            if (mode == LoadSceneMode.Single)
                s_Active = scene.m_Handle;
        }

        private static void Unload(Scene scene)
        {
            foreach (var root in scene.GetRootGameObjects())
                Object.Destroy(root);
            s_Scenes.Remove(Find(scene.m_Handle));
        }

        /// <summary>Moves the source scene's objects into the destination and unloads the source.</summary>
        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            if (!sourceScene.isLoaded || !destinationScene.isLoaded || sourceScene == destinationScene)
                throw new ArgumentException("MergeScenes needs two different loaded scenes.");
            foreach (var root in sourceScene.GetRootGameObjects())
                root.m_Scene = destinationScene.m_Handle;
            if (s_Active == sourceScene.m_Handle)
                s_Active = destinationScene.m_Handle;
            Unload(sourceScene);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || !scene.isLoaded)
                throw new ArgumentException("MoveGameObjectToScene needs a GameObject and a loaded scene.");
            if (go.transform.parent != null)
                throw new ArgumentException("Gameobject is not a root in a scene");
            go.m_Scene = scene.m_Handle;
            go.m_DontDestroyOnLoad = false;
        }
    }
}

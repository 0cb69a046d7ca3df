// Stand-in for the Unity engine (not the engine): AssetBundle. The bundle format is the engine's and
// is not rebuilt: here a bundle is a file that begins with the seven bytes "UnityFS", followed by the
// names of its assets, one a line; names that end in ".unity" are its scenes. Any other file loads as
// null, as in Unity. Its assets are blank placeholders (see Placeholder); its scenes can be loaded
// through SceneManager while it is loaded. The async forms finish at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private static readonly byte[] k_Header = Encoding.ASCII.GetBytes("UnityFS");
        private static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        internal string[] m_AssetNames = Array.Empty<string>();
        internal string[] m_ScenePaths = Array.Empty<string>();
        private readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>();

        /// <summary>The number of bundles loaded and not unloaded.</summary>
        internal static int loadedCount
        {
            get { lock (s_Loaded) return s_Loaded.Count; }
        }

        internal static bool IsBundle(byte[] data, int length) =>
            data != null && length >= k_Header.Length && k_Header.SequenceEqual(data.Take(k_Header.Length));

        /// <summary>Reads a bundle from its bytes; null, with an error logged, when they are not one.</summary>
        internal static AssetBundle Load(byte[] data, int length, string name)
        {
            if (!IsBundle(data, length))
            {
                Debug.LogError($"Unable to read header from archive file: {name}");
                return null;
            }
            var names = Encoding.UTF8.GetString(data, k_Header.Length, length - k_Header.Length)
                .Split('\n', '\r', '\0')
                .Select(n => n.Trim())
                .Where(n => n.Length > 0 && !n.Any(char.IsControl))
                .ToArray();
            var bundle = new AssetBundle
            {
                name = name,
                m_ScenePaths = names.Where(n => n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray(),
                m_AssetNames = names.Where(n => !n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray()
            };
            lock (s_Loaded)
                s_Loaded.Add(bundle);
            return bundle;
        }

        /// <summary>The path of a scene of a loaded bundle, given its path or its file name; else null.</summary>
        internal static string FindScene(string scene)
        {
            lock (s_Loaded)
                return s_Loaded.SelectMany(b => b.m_ScenePaths).FirstOrDefault(p =>
                    string.Equals(p, scene, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(Path.GetFileNameWithoutExtension(p), scene, StringComparison.OrdinalIgnoreCase));
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError($"Unable to open archive file: {path}");
                return null;
            }
            var bytes = File.ReadAllBytes(path);
            return Load(bytes, bytes.Length, Path.GetFileName(path));
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest(LoadFromFile(path));

        public static AssetBundleCreateRequest LoadFromStreamAsync(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                var name = stream is FileStream file ? Path.GetFileName(file.Name) : string.Empty;
                return new AssetBundleCreateRequest(Load(memory.GetBuffer(), (int)memory.Length, name));
            }
        }

        /// <summary>Compression is the engine's: a bundle is copied as it is; other data, or a file that
        /// cannot be read or written, is not copied.</summary>
        public static AssetBundleRecompressOperation RecompressAssetBundleAsync(string inputBundlePath, string outputBundlePath, BuildCompression method)
        {
            var operation = new AssetBundleRecompressOperation();
            try
            {
                var bytes = File.ReadAllBytes(inputBundlePath);
                if (IsBundle(bytes, bytes.Length) && Path.GetFullPath(inputBundlePath) != Path.GetFullPath(outputBundlePath))
                    File.WriteAllBytes(outputBundlePath, bytes);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            operation.SetDone();
            return operation;
        }

        public bool isStreamedSceneAssetBundle => m_ScenePaths.Length > 0;

        public string[] GetAllScenePaths() => (string[])m_ScenePaths.Clone();

        private Object Asset(string assetName)
        {
            lock (m_Assets)
            {
                if (!m_Assets.TryGetValue(assetName, out var asset))
                    m_Assets[assetName] = asset = Placeholder.Create(assetName);
                return asset;
            }
        }

        private Object[] LoadAll(Type type) =>
            m_AssetNames.Where(n => type.IsAssignableFrom(Placeholder.TypeOf(n))).Select(Asset).ToArray();

        public T[] LoadAllAssets<T>() where T : Object => LoadAll(typeof(T)).Cast<T>().ToArray();

        public AssetBundleRequest LoadAllAssetsAsync<T>() => new AssetBundleRequest(LoadAll(typeof(T)));

        /// <summary>Finds the asset by its path or its file name, with or without extension.</summary>
        public AssetBundleRequest LoadAssetAsync(string name)
        {
            var found = m_AssetNames.Where(n =>
                string.Equals(n, name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(Path.GetFileName(n), name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(Path.GetFileNameWithoutExtension(n), name, StringComparison.OrdinalIgnoreCase));
            return new AssetBundleRequest(found.Take(1).Select(Asset).ToArray());
        }

        /// <summary>Unloads the bundle; with true, the assets loaded from it are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            lock (s_Loaded)
                s_Loaded.Remove(this);
            if (unloadAllLoadedObjects)
                lock (m_Assets)
                    foreach (var asset in m_Assets.Values)
                        Destroy(asset);
            Destroy(this);
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle)
        {
            assetBundle = bundle;
            SetDone();
        }

        public AssetBundle assetBundle { get; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object[] assets)
        {
            allAssets = assets;
            SetDone();
        }

        public Object asset => allAssets.FirstOrDefault();

        public Object[] allAssets { get; }
    }

    public class AssetBundleRecompressOperation : AsyncOperation
    {
        internal AssetBundleRecompressOperation() { }
    }

    public struct BuildCompression
    {
        public static readonly BuildCompression LZ4Runtime = new BuildCompression();
    }
}

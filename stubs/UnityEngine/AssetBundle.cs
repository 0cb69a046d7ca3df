// Stand-in for the Unity engine (not the engine): AssetBundle. The bundle format is the engine's and
// is not rebuilt: here a bundle is a file that begins with the seven bytes "UnityFS", followed by the
// names of its assets, one a line; names that end in ".unity" are its scenes. Any other file loads as
// null, as in Unity.
using System;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private static readonly byte[] k_Header = Encoding.ASCII.GetBytes("UnityFS");

        internal string[] m_AssetNames = Array.Empty<string>();
        internal string[] m_ScenePaths = Array.Empty<string>();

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
            return new AssetBundle
            {
                name = name,
                m_ScenePaths = names.Where(n => n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray(),
                m_AssetNames = names.Where(n => !n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)).ToArray()
            };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            Destroy(this);
        }
    }
}

// Stand-in for the Unity engine (not the engine): the asset types, and Resources. Assets are blank
// placeholders that are never rendered or played: a Texture2D knows only its size, read from a PNG or
// JPEG header. An asset's type follows the extension of its name (no known extension: a GameObject).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Resources.Load matches files on disk, where Unity reads packed resources, and keeps one
    /// placeholder per file, making a new one after the old one is destroyed.
    /// </summary>
    public class Texture : Object
    {
        public int width { get; internal set; }

        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        private static int s_Created;

        /// <summary>The number of textures created so far.</summary>
        internal static int createdCount => s_Created;

        internal Texture2D() => System.Threading.Interlocked.Increment(ref s_Created);

        public Texture2D(int width, int height) : this()
        {
            this.width = width;
            this.height = height;
        }

        public bool LoadImage(byte[] data) => LoadImage(data, false);

        /// <summary>Takes the size from PNG or JPEG data; any other data is refused and the texture is unchanged.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            // Only the size is taken in this stub; Unity also decodes the pixels.
            if (!ReadSize(data, out var w, out var h))
                return false;
            width = w;
            height = h;
            return true;
        }

        /// <summary>
        /// Pixels are dropped in this stub, unlike Unity, which stores them; Apply likewise uploads
        /// nothing to the GPU.
        /// </summary>
        public void SetPixels32(Color32[] colors) { }

        public void Apply() { }

        private static int BigEndian(byte[] d, int i, int count)
        {
            var value = 0;
            for (var k = 0; k < count; k++)
                value = (value << 8) | d[i + k];
            return value;
        }

        internal static bool ReadSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d == null)
                return false;
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (d.Length >= 24 && d.Take(8).SequenceEqual(png) && d[12] == 'I' && d[13] == 'H' && d[14] == 'D' && d[15] == 'R')
            {
                width = BigEndian(d, 16, 4);
                height = BigEndian(d, 20, 4);
                return width > 0 && height > 0;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
                return false;
            // JPEG: walk the segments to the frame header (SOF0 to SOF15, less DHT, JPG and DAC).
            for (var i = 2; i + 4 <= d.Length;)
            {
                if (d[i] != 0xFF)
                    return false;
                var marker = d[i + 1];
                if (marker == 0xFF) { i++; continue; }
                if (marker == 0xD9 || marker == 0xDA)
                    return false;
                var length = BigEndian(d, i + 2, 2);
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    if (i + 9 > d.Length)
                        return false;
                    height = BigEndian(d, i + 5, 2);
                    width = BigEndian(d, i + 7, 2);
                    return width > 0 && height > 0;
                }
                i += 2 + length;
            }
            return false;
        }
    }

    [Serializable]
    public struct Color32
    {
        /// <summary>
        /// The channels are dropped in this stub, unlike Unity, where the struct keeps r, g, b and
        /// a.
        /// </summary>
        public Color32(byte r, byte g, byte b, byte a)
        {
        }
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
    }

    public enum AudioType
    {
        OGGVORBIS = 14,
        WAV = 20
    }

    public sealed class AnimationClip : Object { }

    public sealed class Font : Object { }

    public sealed class Shader : Object
    {
        internal Shader() { }
    }

    public class Material : Object
    {
        internal Material() { }
    }

    public class ScriptableObject : Object { }

    /// <summary>Makes the placeholder for an asset by the extension of its name.</summary>
    internal static class Placeholder
    {
        internal static Type TypeOf(string assetPath)
        {
            switch (Path.GetExtension(assetPath).ToLowerInvariant())
            {
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": case ".bmp": case ".exr": case ".tif":
                    return typeof(Texture2D);
                case ".mat": return typeof(Material);
                case ".shader": return typeof(Shader);
                case ".anim": return typeof(AnimationClip);
                case ".ttf": case ".otf": case ".fontsettings": return typeof(Font);
                case ".wav": case ".ogg": case ".mp3": return typeof(AudioClip);
                case ".asset": return typeof(ScriptableObject);
                default: return typeof(GameObject);
            }
        }

        internal static Object Create(string assetPath)
        {
            var type = TypeOf(assetPath);
            var name = Path.GetFileNameWithoutExtension(assetPath);
            var asset = type == typeof(GameObject) ? new GameObject(name, false) : (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }

    /// <summary>The player's Resources: the files under dataPath/Resources, loaded by path without extension.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static T Load<T>(string path) where T : Object
        {
            var folder = Path.Combine(Application.dataPath, "Resources");
            var file = Directory.Exists(folder)
                ? Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).FirstOrDefault(f =>
                    string.Equals(Path.ChangeExtension(Path.GetRelativePath(folder, f), null).Replace('\\', '/'), path.Replace('\\', '/'), StringComparison.OrdinalIgnoreCase)
                    && typeof(T).IsAssignableFrom(Placeholder.TypeOf(f)))
                : null;
            if (file == null)
                return null;
            lock (s_Loaded)
            {
                if (!s_Loaded.TryGetValue(file, out var asset) || !asset)
                    s_Loaded[file] = asset = Placeholder.Create(file);
                return (T)asset;
            }
        }

        /// <summary>
        /// Nothing is unloaded in this stub; Unity frees assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.SetDone();
            return operation;
        }
    }
}

// Test helpers: the stand-in asset server, started once over a data folder that the tests write, with
// the settings (environment) that point the project's hosts, repos and Unity folders at this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace Tests
{
    public static class TestServer
    {
        public static readonly AssetServer.Server Server = AssetServer.Server.Start(TestPlayer.TempDir(), 0);

        public static Uri BaseUri => Server.BaseUri;

        /// <summary>Tenant, container and keys of every built-in repo.</summary>
        public const string Repo = "tenant;container;ak;sk";

        [ModuleInitializer]
        internal static void Settings()
        {
            var root = TestPlayer.TempDir();
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(root, "Data"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(root, "Persistent"));
            Environment.SetEnvironmentVariable("UNITY_TEMPORARY_CACHE_PATH", Path.Combine(root, "Temp"));
            foreach (var host in new[] { "RELEASE_HOST", "RELEASE_CS_HOST", "BETA_HOST", "BETA_CS_HOST" })
                Environment.SetEnvironmentVariable("QUANONEX_" + host, BaseUri.ToString());
            foreach (var repo in new[] { "RELEASE_MATERIAL", "BETA_MATERIAL", "RELEASE_NEW_MATERIAL", "BETA_NEW_MATERIAL" })
                Environment.SetEnvironmentVariable($"QUANONEX_{repo}_REPO", Repo);
        }

        /// <summary>
        /// Writes a resource the server serves: each asset (flag, file name, bytes) becomes a ti_item stored
        /// under cs/{id}/{name}, except the flag "thumb", which becomes a thumbnail. Extra fields are merged in.
        /// </summary>
        public static void AddResource(string id, object fields, params (string flag, string name, byte[] data)[] assets)
        {
            var resource = JObject.FromObject(fields ?? new object());
            resource["id"] = id;
            resource["update_time"] ??= "2024-03-01T10:00:00Z";
            resource["ti_items"] = new JArray(assets.Where(a => a.flag != "thumb").Select(a => new JObject
            {
                ["ti_md5"] = Convert.ToHexString(MD5.HashData(a.data)).ToLowerInvariant(),
                ["ti_format"] = Path.GetExtension(a.name).TrimStart('.'),
                ["ti_size"] = a.data.Length,
                ["ti_storage"] = $"cs/{id}/{a.name}",
                ["ti_file_flag"] = a.flag
            }));
            var properties = resource["custom_properties"] as JObject ?? new JObject();
            properties["thumbnails"] = new JArray(assets.Where(a => a.flag == "thumb").Select(a => $"cs/{id}/{a.name}"));
            resource["custom_properties"] = properties;
            foreach (var asset in assets)
                Write(Path.Combine("files", id, asset.name), asset.data);
            Write(Path.Combine("resources", id + ".json"), System.Text.Encoding.UTF8.GetBytes(resource.ToString()));
        }

        public static void Write(string relPath, byte[] data)
        {
            var path = Path.Combine(Server.DataDir, relPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        /// <summary>The head of a PNG image of the given size, which is all that a placeholder texture reads.</summary>
        public static byte[] Png(int width, int height)
        {
            var png = new List<byte> { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' };
            png.AddRange(BitConverter.GetBytes(width).Reverse());
            png.AddRange(BitConverter.GetBytes(height).Reverse());
            png.AddRange(new byte[] { 8, 6, 0, 0, 0, 0, 0, 0, 0 });
            return png.ToArray();
        }

        public static byte[] Bundle(params string[] assetNames) =>
            System.Text.Encoding.UTF8.GetBytes("UnityFS\n" + string.Join("\n", assetNames) + "\n");
    }
}

// Stand-in for the asset service's storage: reads the data folder (resources/<id>.json, tags.json,
// files/) on each request, so a test may change it while the server runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AssetServer
{
    internal class Store
    {
        /// <summary>
        /// The fields that each include part adds to a resource; other fields are always sent.
        /// </summary>
        private static readonly Dictionary<string, string[]> IncludeParts = new Dictionary<string, string[]>
        {
            ["TI"] = new[] { "ti_items" },
            ["CP"] = new[] { "custom_properties" },
            ["TAG"] = new[] { "tags" },
            ["ST"] = new[] { "status", "is_publish" },
            ["ACT"] = new[] { "act" },
            ["RC_CP"] = new[] { "rc_custom_properties" },
        };

        public readonly string Root;

        public Store(string root)
        {
            Root = root;
        }

        /// <summary>
        /// The resource, or null when not held. "root^child" names the child, fetched as a dependency.
        /// </summary>
        public JObject GetResource(string id)
        {
            id = id.Substring(id.LastIndexOf('^') + 1);
            if (id.Length == 0 || Path.GetFileName(id) != id) return null;
            var file = Path.Combine(Root, "resources", id + ".json");
            return File.Exists(file) ? Parse(File.ReadAllText(file)) as JObject : null;
        }

        /// <summary>
        /// Every resource, in id order.
        /// </summary>
        public List<JObject> GetResources()
        {
            var dir = Path.Combine(Root, "resources");
            if (!Directory.Exists(dir)) return new List<JObject>();
            return Directory.GetFiles(dir, "*.json").OrderBy(file => file, StringComparer.Ordinal)
                .Select(file => Parse(File.ReadAllText(file)) as JObject).Where(resource => resource != null).ToList();
        }

        public List<JObject> GetTags()
        {
            return (ReadTags()?["items"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
        }

        public JObject GetDimensions()
        {
            return ReadTags()?["dimensions"] as JObject ?? new JObject();
        }

        private JObject ReadTags()
        {
            var file = Path.Combine(Root, "tags.json");
            return File.Exists(file) ? Parse(File.ReadAllText(file)) as JObject : null;
        }

        /// <summary>
        /// The file under files/, or null when not held or outside that folder.
        /// </summary>
        public FileInfo GetFile(string relPath)
        {
            var files = Path.Combine(Root, "files") + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(Path.Combine(files, relPath));
            return full.StartsWith(files, StringComparison.Ordinal) && File.Exists(full) ? new FileInfo(full) : null;
        }

        /// <summary>
        /// A copy of the resource without the fields of the include parts not named in include ("TI,CP").
        /// </summary>
        public static JObject Include(JObject resource, string include)
        {
            var asked = new HashSet<string>((include ?? "").Split(',').Select(part => part.Trim().ToUpperInvariant()));
            var copy = (JObject)resource.DeepClone();
            foreach (var part in IncludeParts.Where(part => !asked.Contains(part.Key)))
                foreach (var field in part.Value)
                    copy.Remove(field);
            return copy;
        }

        /// <summary>
        /// The text values in a field: the value itself, or all values of a list or per-language map.
        /// </summary>
        public static IEnumerable<string> Texts(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null) return Enumerable.Empty<string>();
            if (token is JValue value) return new[] { Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture) };
            return token.Children().SelectMany(child => Texts(child is JProperty property ? property.Value : child));
        }

        /// <summary>
        /// A tag's parent id; a top-level tag's is "0".
        /// </summary>
        public static string ParentOf(JObject tag)
        {
            var parent = (string)tag["parent_id"];
            return string.IsNullOrEmpty(parent) ? "0" : parent;
        }

        /// <summary>
        /// Parses JSON keeping date-like strings as the text they are.
        /// </summary>
        public static JToken Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }
    }
}

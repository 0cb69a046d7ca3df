/*
 * Deserialized tree below a tag path. The root lists HierarchyItems, each HierarchyItem lists
 * Child tags, and each Child lists its own HierarchyItems, so the levels alternate to any depth.
 * Names are kept only in en-US and zh-CN. Every level carries an Ext with its tag dimension id and
 * has_next_tag_path list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace SolvaRel.Service.Protocol
{
    [Preserve]
    public class TagCascades
    {
        [JsonProperty("tenant_id")] public string TenantId;

        [JsonProperty("tag_path")] public string TagPath;

        [JsonProperty("hierarchies")] public List<HierarchyItem> Hierarchies;

        [JsonProperty("ext")] public Ext Extension;

        [Preserve]
        public class HierarchyItem
        {
            [JsonProperty("global_hierarchy_name")]
            public GlobalHierarchyName GlobalHierarchyName;

            [JsonProperty("children")] public List<Child> Children;

            [JsonProperty("ext")] public Ext Extension;
        }

        [Preserve]
        public class Child
        {
            [JsonProperty("tag_id")] public string TagId;

            [JsonProperty("global_tag_name")] public GlobalTagName GlobalTagName;

            [JsonProperty("hierarchies")] public List<HierarchyItem> Hierarchies;

            [JsonProperty("ext")] public Ext Extension;
        }

        [Preserve]
        public class GlobalHierarchyName
        {
            /// <summary>
            /// Newtonsoft ignores JSON members with no matching field by default, so names in other
            /// languages are dropped.
            /// </summary>
            [JsonProperty("en-US")] public string EnUs;

            [JsonProperty("zh-CN")] public string ZhCn;
        }


        [Preserve]
        public class GlobalTagName
        {
            [JsonProperty("en-US")] public string EnUs;

            [JsonProperty("zh-CN")] public string ZhCn;
        }


        [Preserve]
        public class Ext
        {
            [JsonProperty("tag_dimension_id")] public string TagDimensionId;

            [JsonProperty("has_next_tag_path")] public List<string> HasNextTagPath;
        }
    }
}

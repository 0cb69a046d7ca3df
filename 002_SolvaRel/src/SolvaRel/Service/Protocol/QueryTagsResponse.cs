/*
 * Response of the tag queries: a count, an empty marker, success and error fields, and a list of
 * TagInfo records. Each TagInfo holds names and descriptions keyed by language code.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace SolvaRel.Service.Protocol
{
    [Preserve]
    public class QueryTagsResponse
    {
        [JsonProperty("count")] public int count;

        public bool bSuccess = true;

        // empty string means request success.
        public string errorMsg = "";

        [JsonProperty("empty")] public bool empty;

        /// <summary>
        /// No initializer, so items is null until the JSON fills it.
        /// </summary>
        [JsonProperty("items")] public List<TagInfo> items;
    }

    [Preserve]
    public class TagInfo
    {
        [JsonProperty("id")] public string id;

        [JsonProperty("global_tag_name")] public Dictionary<string, string> global_tag_name;

        [JsonProperty("global_tag_description")]
        public Dictionary<string, string> global_tag_description;

        [JsonProperty("order_num")] public int order_num;

        [JsonProperty("tag_dimension_id")] public string tag_dimension_id;

        [JsonProperty("tag_dimension_group_id")]
        public int tag_dimension_group_id;

        [JsonProperty("parent_id")] public string parent_id;

        [JsonProperty("tag_status")] public int tag_status;

        [JsonProperty("tenant_id")] public string tenant_id;

        [JsonProperty("create_time")] public string create_time;

        [JsonProperty("update_time")] public string update_time;

        /// <summary>
        /// The default zh-CN matches LanguageType.ZhCn.
        /// </summary>
        public string GetTagName(string type = "zh-CN")
        {
            // Returns null when the language is missing; a null global_tag_name dictionary throws
            // instead.
            global_tag_name.TryGetValue(type, out var value);
            return value;
        }

        public string GetTagDescription(string type = "zh-CN")
        {
            // Same rule as GetTagName: null for a missing language, a throw for a null dictionary.
            global_tag_description.TryGetValue(type, out var value);
            return value;
        }
    }
}

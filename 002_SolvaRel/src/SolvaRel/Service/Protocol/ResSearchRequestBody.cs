using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace SolvaRel.Service.Protocol
{
    /// <summary>
    /// The body of a resource search: one page of the resources that match Filter and not
    /// NotFilter, with the metadata parts that Include names.
    /// </summary>
    [Preserve]
    internal class ResSearchRequestBody
    {
        [JsonProperty("offset")] public int Offset;

        [JsonProperty("limit")] public int Limit;

        [JsonProperty("include")] public string Include;

        [JsonProperty("filter")] public string Filter;

        [JsonProperty("not_filter")] public string NotFilter;
    }
}

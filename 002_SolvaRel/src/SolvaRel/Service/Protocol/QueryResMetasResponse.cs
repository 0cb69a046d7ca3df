/*
 * Result of a meta query: Items starts empty and IsSuccess true, so an untouched instance reads as
 * an empty success.
 */
using System.Collections.Generic;
using SolvaRel.Service.ResponseBody;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace SolvaRel.Service.Protocol
{
    [Preserve]
    public class QueryResMetasResponse
    {
        [JsonProperty("count")] public long Count;

        public string ErrorMsg;

        [JsonProperty("items")] public List<ResourceInfoData> Items = new List<ResourceInfoData>();

        public bool IsSuccess = true;
    }
}

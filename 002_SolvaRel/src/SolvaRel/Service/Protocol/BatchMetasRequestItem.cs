/*
 * Wraps one resource id, so a batch detail request body is sent as a list of objects with a
 * resource_id field.
 */
using System;
using Newtonsoft.Json;

namespace SolvaRel.Service.Protocol
{
    [Serializable]
    struct BatchMetasRequestItem  //用于批量请求资源详情时序列化数组内的单个item
    {
        [JsonProperty("resource_id")]
        public string resource_id;

        public BatchMetasRequestItem(string resourceID)
        {
            resource_id = resourceID;
        }
    }
}

using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolvaRel.Service.Protocol
{
    [Serializable]
    class BatchMetasRequestResponse : IResponseSerializeCallback
    {
        /// <summary>
        /// Both lists start empty, so a reply that leaves out a key still gives an empty list
        /// instead of null.
        /// </summary>
        [JsonProperty("fail")]
        public List<BatchMetasRequestError> fail = new List<BatchMetasRequestError>();
        [JsonProperty("success")]
        public List<VelnoTixMeta> success = new List<VelnoTixMeta>();

        /// <summary>
        /// Each resource builds its picture assets, as a single reply does.
        /// </summary>
        public void OnDeserialized()
        {
            foreach (var meta in success)
                meta.OnDeserialized();
        }
    }
}

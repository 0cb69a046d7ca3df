/*
 * Request body whose two fields serialize under the JSON names size and keyword.
 */
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace SolvaRel.Service.Protocol
{
    [Preserve]
    internal class QUANONEXEvritraRequest
    {
        [JsonProperty("size")] public int Size;

        [JsonProperty("keyword")] public string Keyword;
    }
}

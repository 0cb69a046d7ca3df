/*
 * Technical metadata of a file in JSON form, with CustomProperties kept as a raw JObject.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Scripting;

namespace SolvaRel.Service.Protocol
{
    [Preserve]
    public class TechFileMeta
    {
        /// <summary>
        /// Parameterless constructor that Newtonsoft uses when deserializing.
        /// </summary>
        public TechFileMeta()
        {
        }

        /// <summary>
        /// The format argument goes to lc_ti_format, not ti_format. ti_res_version stays 0 and
        /// CustomProperties null, and both the printable and source-file flags are set true.
        /// </summary>
        public TechFileMeta(long tiSize, string tiStorage, string format, string tiMd5, string fileTag)
        {
            lc_ti_format = format;
            ti_printable = true;
            ti_size = tiSize;
            ti_storage = tiStorage;
            ti_md5 = tiMd5;
            ti_is_source_file = true;
            ti_file_flag = fileTag;
        }

        [JsonProperty("ti_format")] public string ti_format;

        [JsonProperty("ti_res_version")] public int ti_res_version;


        [JsonProperty("ti_printable")] public bool ti_printable;

        [JsonProperty("ti_size")] public long ti_size;

        [JsonProperty("ti_storage")] public string ti_storage;

        [JsonProperty("ti_md5")] public string ti_md5;

        [JsonProperty("custom_properties")] public JObject CustomProperties;

        [JsonProperty("ti_file_flag")] public string ti_file_flag;

        [JsonProperty("ti_is_source_file")] public bool ti_is_source_file;

        [JsonProperty("lc_ti_format")] public string lc_ti_format;
    }
}

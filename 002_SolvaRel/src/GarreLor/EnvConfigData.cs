/*
 * Shape of the environment configuration read with Newtonsoft.Json. Its flags are kept as strings,
 * and Env maps by its member name and starts as an empty dictionary.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarreLor
{

    /// <summary>
    /// 环境配置数据
    /// </summary>
    public class EnvConfigData
    {
        /// <summary>
        /// 是否使用环境缓存标识
        /// </summary>
        [JsonProperty("useconfigcache")]
        public string UseConfigCache;
        [JsonProperty("cache")]
        public string Cache;
        
        [JsonProperty("isneedcheckupdate")]
        public string IsneedCheckUpdate;

        // 环境多地址
        public Dictionary<string, AddressHost> Env = new Dictionary<string, AddressHost>();
    }
}

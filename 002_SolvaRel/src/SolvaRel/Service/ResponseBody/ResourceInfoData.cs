using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using SolvaRel.Service.Protocol;
namespace SolvaRel.Service.ResponseBody
{
    /// <summary>
    /// 资源源数据信息  与资源详情接口相关 用于json反序列化 不应该有其他使用
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    public class ResourceInfoData
    {
        /// <summary>
        /// 资源唯一ID
        /// </summary>
        [JsonProperty("id")]
        public string ResId = "none";
        /// <summary>
        /// 库标识
        /// </summary>
        [JsonProperty("container_id")]
        public string Container;
        /// <summary>
        /// 自定义分类列表
        /// </summary>
        [JsonProperty("tags")]
        public List<string> Categories = new List<string>();
        /// <summary>
        /// 发布状态
        /// </summary>
        [JsonProperty("status")]
        public string Status = "AUDIT_WAITING";
        /// <summary>
        /// 是否已发布
        /// </summary>
        [JsonProperty("is_publish")]
        public bool IsPublish = false;
        /// <summary>
        /// 国际化标题
        /// </summary>
        [JsonProperty("global_title")]
        public Dictionary<string, string> GlobalTitle = new Dictionary<string, string>();
        /// <summary>
        /// 国际化描述
        /// </summary>
        [JsonProperty("global_description")]
        public Dictionary<string, string> GlobalDescription = new Dictionary<string, string>();
        /// <summary>
        /// 国际化关键词
        /// </summary>
        [JsonProperty("global_keywords")]
        public Dictionary<string, List<string>> GlobalKeywords = new Dictionary<string, List<string>>();
        /// <summary>
        /// 国际化标签
        /// </summary>
        [JsonProperty("global_label")]
        public Dictionary<string, List<string>> GlobalTags = new Dictionary<string, List<string>>();
        /// <summary>
        /// 创建人
        /// </summary>
        [JsonProperty("creator")]
        public string Creator = "";
        /// <summary>
        /// 技术文件列表
        /// </summary>
        [JsonProperty("ti_items")]
        public List<Protocol.TechFileMeta> TiItems = new List<Protocol.TechFileMeta>();
        /// <summary>
        /// 语言
        /// </summary>
        [JsonProperty("language")]
        public string Language = "zh-CN";
        /// <summary>
        /// 资源业务自定义标识
        /// </summary>
        [JsonProperty("busi_version")]
        public string BusiVersion = "";
        /// <summary>
        ///  个人开发者
        /// </summary>
        [JsonProperty("publisher")]
        public string Publisher = "";
        /// <summary>
        /// 内容提供商
        /// </summary>
        [JsonProperty("provider")]
        public string Provider = "";
        /// <summary>
        /// 来源
        /// </summary>
        [JsonProperty("provider_source")]
        public string ProviderSource = "";
        /// <summary>
        /// 发行方式
        /// </summary>
        [JsonProperty("provider_mode")]
        public string ProviderMode = "";
        /// <summary>
        /// 版权信息
        /// </summary>
        [JsonProperty("right")]
        public string Right = "";
        /// <summary>
        /// 国际化cr描述
        /// </summary>
        [JsonProperty("global_cr_description")]
        public Dictionary<string, string> GlobalCrDescription = new Dictionary<string, string>();
        /// <summary>
        /// 作者
        /// </summary>
        [JsonProperty("author")]
        public string Author = "";
        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty("create_time")]
        public string CreateTime = "";
        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty("update_time")]
        public string UpdateTime = "";
        /// <summary>
        /// 自定义扩展对象
        /// </summary>
        [JsonProperty("custom_properties")]
        public JObject CustomProperties = null;
        /// <summary>
        /// 资源类型编码
        /// </summary>
        [JsonProperty("resource_type_code")]
        public string ResourceTypeCode = null;
        /// <summary>
        /// 是否拥有版权
        /// </summary>
        [JsonProperty("has_right")]
        public bool HasRight = false;
        /// <summary>
        /// 版权开始时间
        /// </summary>
        [JsonProperty("right_start_date")]
        public long? RightStartDate = null;
        /// <summary>
        /// 版权结束时间
        /// </summary>
        [JsonProperty("right_end_date")]
        public long? RightEndDate = null;
    }
}

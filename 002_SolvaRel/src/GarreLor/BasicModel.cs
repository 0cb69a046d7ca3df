/*
 * Describes one resource request for the editor or pre-download, keyed either by a resource id or
 * by a file path. Each public constructor tests the incoming string with IsGuid, stores it in
 * exactly one of ResourceId or FilePath and leaves the other empty. It then fills tenant and
 * coverage through SetDefaultInfo, which reads the shared TenantInfoMgr singleton. The internal
 * constructor instead copies a LocalResInfo record and does not touch tenant data. Equals decides
 * identity from id, style, LOD and category only.
 */
using System.Text.RegularExpressions;

namespace GarreLor
{
    /// <summary>
    /// 编辑器获取/预下载时，传入的参数
    /// </summary>
    public class BasicModel
    {
        /// <summary>
        /// 是否精确匹配
        /// </summary>
        public bool ExactMatch = false;
        /// <summary>
        /// NDcs测试/预发布 传入的访问参数, 该接口即将弃用， 建议使用 public BasicModel(string param, LODValue LodValue, ResStyle styleValue, FileCategory category, bool exactMatch = false)
        /// </summary>
        /// <param name="param">文件全路径或资源ID(文件全路径需包含格式)</param>
        /// <param name="LodValue">LOD类型</param>
        /// <param name="styleValue">风格类型</param>
        /// <param name="category">模型分类类型</param>
        [System.Obsolete("该接口即将弃用， 建议使用 public BasicModel(string param, LODValue LodValue, ResStyle styleValue, FileCategory category, bool exactMatch = false)")]
        public BasicModel(string param, LODValue LodValue = LODValue.LOD0, ResStyle styleValue = ResStyle.NONE, string category = "")
        {
            // A GUID-shaped string is taken as a resource id. Anything else, including null or
            // empty, is kept as a path, so FilePath can end up null.
            if (IsGuid(param))
            {
                ResourceId = param;
                FilePath = "";
            }
            else
            {
                FilePath = param;
                ResourceId = "";
            }

            // ExactMatch is not assigned in this overload, so it keeps its field default of false.
            Lod = LodValue;
            resStyle = styleValue;
            Version = "";
            Category = category;
            Platform = "";
            // Must run after ResourceId is set, because the repository lookup keys on it. For a
            // path input it is looked up with an empty id.
            SetDefaultInfo();
        }

        /// <summary>
        /// NDcs测试/预发布 传入的访问参数
        /// </summary>
        /// <param name="param">文件全路径或资源ID(文件全路径需包含格式)</param>
        /// <param name="LodValue">LOD类型</param>
        /// <param name="styleValue">风格类型</param>
        /// <param name="category">模型分类类型</param>
        /// <param name="exactMatch">精确匹配</param>
        public BasicModel(string param, LODValue LodValue, ResStyle styleValue, FileCategory category, bool exactMatch = false)
        {
            if (IsGuid(param))
            {
                ResourceId = param;
                FilePath = "";
            }
            else
            {
                FilePath = param;
                ResourceId = "";
            }

            Lod = LodValue;
            resStyle = styleValue;
            Version = "";
            // FileCategory.NONE becomes an empty category. Any other value is stored as its enum
            // name.
            if (category == FileCategory.NONE)
            {
                Category = "";
            }
            else
            {
                Category = category.ToString();
            }
            ExactMatch = exactMatch;
            Platform = "";
            SetDefaultInfo();
        }

        /// <summary>
        /// Rebuilds a request from a cached local record. Tenant_Id and StrCoverage are not set
        /// here and stay null.
        /// </summary>
        internal BasicModel(LocalResInfo source)
        {
            ResourceId = source.m_ResourceId;
            md5 = source.m_md5;
            Lod = source.m_Lod;
            resStyle = source.m_resStyle;
            Category = source.m_Category;
            Platform = source.m_Platform;
            Version = source.m_Version;
            // FilePath prefers the recorded file and falls back to the original source path only
            // when none was recorded.
            if (string.IsNullOrEmpty(source.m_filePath))
            {
                FilePath = source.m_SourceResPath;
            }
            else
            {
                FilePath = source.m_filePath;
            }
        }
        /// <summary>
        /// 文件全路径
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// 资源ID
        /// </summary>
        public string ResourceId { get; set; }
        /// <summary>
        /// lod级别
        /// </summary>
        public LODValue Lod { get; set; }
        /// <summary>
        /// 风格类型
        /// </summary>
        public ResStyle resStyle { get; set; }
        /// <summary>
        /// vrlife分类
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// 覆盖级别
        /// </summary>
        public string StrCoverage { get; set; }
        /// <summary>
        /// 租户id
        /// </summary>
        public string Tenant_Id { get; set; }

        internal string md5 { get; set; }

        internal string Platform { get; set; }

        internal string Version { get; set; }

        /// <summary>
        /// Two models are equal when id, style, LOD and category match. FilePath, version, platform
        /// and ExactMatch are ignored, so two path-based models with empty ids and the same
        /// settings compare equal.
        /// </summary>
        internal bool Equals(BasicModel other)
        {
            if (ResourceId == other.ResourceId && 
                resStyle == other.resStyle &&
                Lod == other.Lod &&
                Category == other.Category
                )
            {
                return true;
            }

            return false;
        }

        private void SetDefaultInfo()
        {
            TenantInfoData tenantData = TenantInfoMgr.Instance.GetTenantInfo();
            // A repository set by ResFactory.SetResRepo for this resource id takes the environment's place.
            var repo = TenantInfoMgr.Instance.GetResRepo(ResourceId);
            // Without a repository, the tenant comes from the environment's tenant data and the
            // coverage defaults to CoverageType.ORG_ND.
            Tenant_Id = repo?.Tenant ?? tenantData.tenant_id;
            StrCoverage = repo?.Container ?? CoverageType.ORG_ND;
        }

        private bool IsGuid(string str)
        {
            // Null or empty text is never treated as a GUID.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            // Accepts only the plain 8-4-4-4-12 hex form in either letter case, e.g.
            // 3f2504e0-4f89-11d3-9a0c-0305e82c3301. Braces, parentheses or a missing hyphen make
            // the match fail.
            Match m = Regex.Match(str, @"^[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}$", RegexOptions.IgnoreCase);
            return m.Success;
        }
    }
}

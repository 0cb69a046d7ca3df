namespace GarreLor
{
    /// <summary>
    /// 预下载时，传入的参数
    /// </summary>
    public class DownloadModel
    {
        /// <summary>
        /// 是否精确匹配
        /// </summary>
        public bool ExactMatch = false;
        /// <summary>
        /// Internal switch not set by any public constructor.
        /// </summary>
        internal bool bPreDownUseReturnRes = false;
        /// <summary>
        /// Without arguments, ResourceId is null when SetDefaultInfo copies it, so
        /// RequestResourceID stays null even if ResourceId is set later.
        /// </summary>
        public DownloadModel()
        {
            SetDefaultInfo();
        }
        /// <summary>
        /// 该接口即将弃用, 建议使用:DownloadModel(string resourceId, LODValue LodValue, ResStyle styleValue, FileCategory category, bool exactMatch = false)
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="LodValue"></param>
        /// <param name="styleValue"></param>
        /// <param name="category"></param>
        [System.Obsolete("该接口即将弃用, 建议使用:DownloadModel(string resourceId, LODValue LodValue, ResStyle styleValue, FileCategory category, bool exactMatch = false)")]
        public DownloadModel(string resourceId, LODValue LodValue = LODValue.LOD0, ResStyle styleValue = ResStyle.NONE, string category = "")
        {
            ResourceId = resourceId;
            Lod = LodValue;
            resStyle = styleValue;
            VrLifeCategory = category;
            SetDefaultInfo();
        }
        public DownloadModel(string resourceId, LODValue LodValue, ResStyle styleValue, FileCategory category, bool exactMatch = false)
        {
            ResourceId = resourceId;
            Lod = LodValue;
            resStyle = styleValue;
            // NONE becomes an empty category so it matches the default from the older constructor.
            if (category == FileCategory.NONE)
            {
                VrLifeCategory = "";
            }
            else
            {
                VrLifeCategory = category.ToString();
            }
            ExactMatch = exactMatch;
            SetDefaultInfo();
        }

        /// <summary>
        /// 若不调用，值为默认值
        /// </summary>
        /// <param name="tenantID"></param>
        /// <param name="strCoverage"></param>
        public void SetQUANONEXInfo(string tenantID, string strCoverage)
        {
            Tenant_Id = tenantID;
            StrCoverage = strCoverage;
        }

        private void SetDefaultInfo()
        {
            TenantInfoData tenantData = TenantInfoMgr.Instance.GetTenantInfo();
            // A repository set by ResFactory.SetResRepo for this resource id takes the environment's place.
            var repo = TenantInfoMgr.Instance.GetResRepo(ResourceId);
            Tenant_Id = repo?.Tenant ?? tenantData.tenant_id;
            StrCoverage = repo?.Container ?? CoverageType.ORG_ND;
            // Snapshot of ResourceId at construction; later changes to ResourceId are not
            // reflected here.
            RequestResourceID = this.ResourceId;
        }
        /// <summary>
        /// 文件索引ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 资源ID
        /// </summary>
        public string ResourceId { get; set; }
        /// <summary>
        /// 虚拟生活分类
        /// </summary>
        public string VrLifeCategory { get; set; }
        /// <summary>
        /// LOD 类型
        /// </summary>
        public LODValue Lod { get; set; }
        /// <summary>
        /// 风格类型
        /// </summary>
        public ResStyle resStyle { get; set; }
        /// <summary>
        /// 单个任务进度监听
        /// </summary>
        public System.Action<DownloadProgress> progressAction { get; set; }
        /// <summary>
        /// 覆盖级别
        /// </summary>
        public string StrCoverage { get; set; }
        /// <summary>
        /// 租户ID
        /// </summary>
        public string Tenant_Id { get; set; }
        /// <summary>
        /// 查询索引
        /// </summary>
        internal string RequestResourceID { get; set; }
    }
}

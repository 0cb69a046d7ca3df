/*
 * Holds the request and result types for logo downloads. LogoModel describes which logo is wanted
 * and, when constructed, fills tenant id and coverage from TenantInfoMgr, preferring a repository
 * registered for the resource id. DownLoadLogoData carries the request back with its local path,
 * cache id and error text. DelegateLogoData pairs a model with its DownloadData, and BatchLogoData
 * bundles a cache row with a result for batch callbacks.
 */
namespace GarreLor
{
    public class LogoModel
    {
        /// <summary>
        /// 缓存Logo
        /// </summary>
        public LogoModel(string resourceID, LogoType logoType, CameraPos cameraPosition, LogoSize sizeValue, bool isAlwaysNews = false)
        {
            ResourceID = resourceID;
            MultiLogoType = logoType;
            CameraPosition = cameraPosition;
            SizeValue = sizeValue;
			isAlwaysNew = isAlwaysNews;
            // No image size is requested; ImageSizeModel.GetImageSize maps None to an empty
            // fragment.
            ImageSizeValue = ImageSize.None;
            // Runs after ResourceID is assigned because the repository lookup is keyed on it.
            SetDefaultInfo();
        }

        /// <summary>
        /// 缓存Logo
        /// </summary>
        public LogoModel(string resourceID, LogoType logoType, CameraPos cameraPosition, LogoSize sizeValue, ImageSize sizeImage, bool isAlwaysNews = false)
        {
            ResourceID = resourceID;
            MultiLogoType = logoType;
            CameraPosition = cameraPosition;
            SizeValue = sizeValue;
            ImageSizeValue = sizeImage;
            isAlwaysNew = isAlwaysNews;         
            SetDefaultInfo();
        }
        /// <summary>
        /// 资源Id
        /// </summary>
        public string ResourceID { get; set; }
        /// <summary>
        /// 资源类型
        /// </summary>
        public LogoType MultiLogoType { get; set; }
        /// <summary>
        /// 相机类型
        /// </summary>
        public CameraPos CameraPosition { get; set; }
        /// <summary>
        /// Logo大小值
        /// </summary>
        public LogoSize SizeValue { get; set; }
        /// <summary>
        /// 更新热度
        /// </summary>
        public bool isAlwaysNew { get; set; }
        /// <summary>
        /// 覆盖地域
        /// </summary>
        public string StrCoverage { get; set; }
        /// <summary>
        /// 租户ID
        /// </summary>
        public string Tenant_Id { get; set; }

        public ImageSize ImageSizeValue { get; set; }

        /// <summary>
        /// 设置默认信息
        /// </summary>
        private void SetDefaultInfo()
        {
            var tenantInfo = TenantInfoMgr.Instance.GetTenantInfo();
            // A repository set by ResFactory.SetResRepo for this resource id takes the environment's place.
            var repo = TenantInfoMgr.Instance.GetResRepo(ResourceID);
            // Each value falls back on its own: a repo with a null Tenant still takes tenant_id
            // from the environment, and a null Container gives CoverageType.ORG_ND.
            Tenant_Id = repo?.Tenant ?? tenantInfo.tenant_id;
            StrCoverage = repo?.Container ?? CoverageType.ORG_ND;
        }

    }

	/// <summary>
    /// 下载回调data
    /// </summary>
    public class DownLoadLogoData
    {
        /// <summary>
        /// 默认的
        /// </summary>
        internal DownLoadLogoData()
        {
        }
        /// <summary>
        /// 通过实例化来创建匹配关系(成功后返回的结果)
        /// </summary>
        /// <param name="model"></param>
        /// <param name="taskid"></param>
        internal DownLoadLogoData(LogoModel model, string taskid)
        {
            // Keeps the caller's LogoModel instance, so the result refers to the same request
            // object rather than a copy.
            logoModel = model;
            taskID = taskid;
        }

        /// <summary>
        /// 本地资源是否已存在
        /// </summary>
        public bool IsLocalExist { set; get; }
        /// <summary>
        /// 加载失败后的提示消息
        /// </summary>
        public string ErrorMsg { set; get; }
        /// <summary>
        /// 本地根路径
        /// </summary>
        public string LocalPath { set; get; }
        /// <summary>
        /// 缓存表中的唯一ID
        /// </summary>
        public string Id { set; get; }
        /// <summary>
        /// 外部请求数据
        /// </summary>
        public LogoModel logoModel { set; get; }
        /// <summary>
        /// 任务ID标签
        /// </summary>
        internal string taskID { get; set; }


    }

    internal class DelegateLogoData
    {
        /// <summary>
        /// Pairs the download info with the logo request it belongs to, storing both as given.
        /// </summary>
        public DelegateLogoData(DownloadData Infodata, LogoModel logoModel)
        {
            data = Infodata;
            this.logoModel = logoModel;
        }
        public LogoModel logoModel { get; set; }

        public DownloadData data { get; set; }
    }

    /// <summary>
    /// 批量下载回调
    /// </summary>
    internal class BatchLogoData
    {
        /// <summary>
        /// LogoCache is the table row and LogoInfo is the per-request result. LocalPath and
        /// IsLocalExist are held here apart from the same-named properties of LogoInfo, and the
        /// constructor copies all four as given.
        /// </summary>
        public LogoCacheData LogoCache;
        public DownLoadLogoData LogoInfo;
        public string LocalPath;
        public bool IsLocalExist;

        public BatchLogoData(LogoCacheData logoCache, DownLoadLogoData logoInfo, string localPath, bool isLocalExist)
        {
            LogoCache = logoCache;
            LogoInfo = logoInfo;
            LocalPath = localPath;
            IsLocalExist = isLocalExist;
        }
    }
}

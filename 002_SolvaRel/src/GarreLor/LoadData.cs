/*
 * Describes one load request as it moves through the loader. It is built either from a direct path
 * (internal constructor) or from a resource id with LOD, style and category (public constructor).
 * Both constructors start the request in LoadStatus.Waiting and store the optional finish and
 * progress callbacks. Fields that the chosen constructor does not set keep their default values.
 */
using System;

namespace GarreLor
{
    /// <summary>
    /// 下载数据
    /// </summary>
    public class LoadData
    {
        /// <summary>
        /// Used for path-based loads, so ResourceId, Lod, resStyle and Category stay at their
        /// defaults. The parameter order differs from the public constructor: isAlwaysNews comes
        /// after the callbacks here.
        /// </summary>
        internal LoadData(LoaderResType loaderType, string path, bool important, DelegateLoadFinished dgLoadFinished = null, Action<LoadProgress> progressAction = null, bool isAlwaysNews = false, bool exactMatch = false)
        {
            LoaderType = loaderType;
			Path = path;
            DgLoadFinished = dgLoadFinished;
            LoadStatus = LoadStatus.Waiting;
            ProgressAction = progressAction;
            Important = important;
            isAlwaysNew = isAlwaysNews;
            ExactMatch = exactMatch;
        }
        /// <summary>
        /// 数据下载
        /// </summary>
        public LoadData(LoaderResType loaderType, string resourceId, LODValue lodValue, ResStyle resourceStyle, bool important, string category, bool isAlwaysNews = false, DelegateLoadFinished dgLoadFinished = null, Action<LoadProgress> progressAction = null, bool exactMatch = false)
        {
            // Path is left null here; the request is identified by ResourceId and the tag values.
            LoaderType = loaderType;
            ResourceId = resourceId;
            Lod = lodValue;
            this.resStyle = resourceStyle;
            DgLoadFinished = dgLoadFinished;
            LoadStatus = LoadStatus.Waiting;
            ProgressAction = progressAction;
            Important = important;
            isAlwaysNew = isAlwaysNews;
            Category = category;
            ExactMatch = exactMatch;
        }

        /// <summary>
        /// 资源ID
        /// </summary>
        public string ResourceId { get; set; }
        /// <summary>
        /// 城镇级别（LOD表示城镇剔除优先级，LOD0的剔除优先级最低）
        /// </summary>
		public LODValue Lod { get; set; }
        /// <summary>
        /// 资源风格（分为A类标准建筑、B类豪华建筑、C随机建筑）
        /// </summary>
        public ResStyle resStyle { get; set; }
        /// <summary>
        /// 资源类型
        /// </summary>
        public LoaderResType LoaderType { get; set; }
        /// <summary>
        /// 资源文件存储地址
        /// </summary>
		public string Path { get; set; }
        /// <summary>
        /// Internal, so only code inside the library can move a request out of Waiting.
        /// </summary>
        internal LoadStatus LoadStatus { get; set; }
        /// <summary>
        /// 是否优先下载
        /// </summary>
        public bool Important { get; set; }
        /// <summary>
        /// 更新热度
        /// </summary>
        public bool isAlwaysNew { get; set; }
        /// <summary>
        /// 文件类型(单个)
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// 请求资产包的标签是否完全匹配
        /// </summary>
        internal bool ExactMatch { get; set; }
        /// <summary>
        /// 进度结果回调
        /// </summary>
        public Action<LoadProgress> ProgressAction;
        /// <summary>
        /// 下载回调
        /// </summary>
        public DelegateLoadFinished DgLoadFinished { get; set; }
    }
}

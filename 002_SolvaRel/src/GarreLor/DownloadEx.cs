/*
 * Defines two download records: the public DownloadData handed back to callers, and the internal
 * DownloadInfo that tracks one request while it runs. DownloadData can be built straight from a
 * DownloadInfo, copying its ids, paths, version, platform, category, LOD, style and progress
 * delegate. DownloadInfo derives its file name and extension from Url. IsSameResource and
 * IsSameUrl decide whether two requests describe the same thing. Progress is read through a
 * delegate supplied by the downloader.
 */
using GarreLor;

namespace GarreLor
{
    /// <summary>
    /// 下载数据
    /// </summary>
    public class DownloadData
    {
        #region 属性
        /// <summary>
        /// 文件索引ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 任务ID 一组任务归类的ID
        /// </summary>
        public string TaskID { get; set; }
        /// <summary>
        /// 资源ID
        /// </summary>
        public string ResourceId { get; set; }
 
        /// <summary>
        /// 本地路径 完整路径包含文件全称
        /// </summary>
        public string LocalPath { get; set; }
     
        /// <summary>
        /// 错误描述 Null 表示没有任何错误
        /// </summary>
        public string Error { get; set; }
 
        /// <summary>
        /// 资源
        /// </summary>
        public string Version { get; set; }
    
        /// <summary>
        /// 所属平台类型
        /// </summary>
        public string Platform { get; set; }
        /// <summary>
        /// VR Life分类
        /// </summary>
        public string VrLifeCategory { get; set; }


        public LODValue Lod { get; set; }

        public ResStyle resStyle { get; set; }

        /// <summary>
        /// Delegate that reports progress when invoked. Only the constructor taking a DownloadInfo
        /// copies it in.
        /// </summary>
        public DownloadProgress downloadProgress;
        /// <summary>
        /// 下载错误码
        /// </summary>
        public ResFactoryErrorCode ErrorCode { get; set; }

        public DownloadData()
        {

        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id"></param>
        /// <param name="resourceId"></param>
        /// <param name="lod"></param>
        /// <param name="version"></param>
        /// <param name="localPath"></param>
        /// <param name="error"></param>
        public DownloadData(string id, string resourceId,LODValue lod,string version,string localPath,string error, ResStyle resStyles = ResStyle.NONE, bool isLocals = false, string platform = "", string vrlifeCate = "")
        {
            // Only ErrorCode is forced to NONE. TaskID and downloadProgress are left unset by this
            // overload.
            this.Id = id;
            ResourceId = resourceId;
            Lod = lod;
            this.Version = version;
            LocalPath = localPath;
            Error = error;
            resStyle = resStyles;
            this.isLocalNew=isLocals;
            Platform = platform;
            VrLifeCategory = vrlifeCate;
            ErrorCode = ResFactoryErrorCode.NONE;
        }
        /// <summary>
        /// Converts a running request into the caller-facing result. ErrorCode always starts at
        /// NONE, whatever the request's Error text says.
        /// </summary>
        internal DownloadData(DownloadInfo downloadInfo)
        {
            this.TaskID = downloadInfo.TaskID;
            this.Id = downloadInfo.Id;
            this.ResourceId = downloadInfo.ResourceId;
            this.Lod = downloadInfo.Lod;
            this.Version = downloadInfo.Version;
            this.LocalPath = downloadInfo.LocalPath;
            this.Error = downloadInfo.Error;
            resStyle = downloadInfo.ResStyle;
            Platform = downloadInfo.Platform;
            VrLifeCategory = downloadInfo.VrLifeCategory;
            this.downloadProgress = downloadInfo.downloadProgress;
            ErrorCode = ResFactoryErrorCode.NONE;
        }

       
        /// <summary>
        /// Set only through the public constructor's isLocals argument.
        /// </summary>
        internal bool isLocalNew { get; set; }
        #endregion

        /// <summary>
        /// Id, TaskID and LocalPath are not part of this text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("ResourceId:{0} Error:{1} Version:{2} Platform:{3} VrLifeCategory:{4} Lod:{5} resStyle:{6} ErrorCode:{7}",
                ResourceId,
                Error,
                Version,
                Platform,
                VrLifeCategory,
                Lod,
                resStyle,
                ErrorCode);
        }
    }
}

namespace GarreLor
{
    /// <summary>
    /// 下载详情数据
    /// </summary>
    internal class DownloadInfo
    {
        /// <summary>
        /// Returns the current progress when invoked. DownProgress reads it and reports 0 while it
        /// is unset.
        /// </summary>
        public DownloadProgress downloadProgress;

        /// <summary>
        /// 是否相同资源
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool IsSameResource(DownloadInfo info)
        {
            // Two requests are the same resource only when id, LOD, category, platform, Unity
            // version, style and file type all match and their logo models agree. A missing logo
            // on either side counts as agreement.
            return
                info.ResourceId == ResourceId &&
                info.Lod == Lod &&
                info.VrLifeCategory == VrLifeCategory &&
                info.Platform == Platform &&
                info.UnityVersion == UnityVersion &&
                info.ResStyle == ResStyle &&
                info.FileType == FileType &&
                EqualsLogoModel(info.logoModel);
        }

        public bool IsSameUrl(DownloadInfo info)
        {
            // Uses string.CompareTo, which compares culture-sensitively rather than ordinally.
            if (info.Url.CompareTo(Url) == 0)
            {
                return true;
            }

            return false;

        }


        /// <summary>
        /// Callback of DownloadMgr's DownloadFinished type; null until a caller assigns one.
        /// </summary>
        public DownloadMgr.DownloadFinished DownloadFinishCallback = null;
        /// <summary>
        /// Url starts empty in every constructor, so FullName and FileFormat can be read before a
        /// URL is known; they then return empty text.
        /// </summary>
        public DownloadInfo()
        {
            Url = "";
        }

        public DownloadInfo(string id)
        {
            Id = id;
            Url = "";
        }

        public DownloadInfo(string taskID, string id, string resourceId, string localFloder="", string vrLifeCategory="", string platform = "", string unityVersion = "", LODValue lod = LODValue.LOD0, ResStyle resStyle = ResStyle.NONE, bool exactMatch = false)
        {
            TaskID = taskID;
            ResourceId = resourceId;
            // Keeps the id as first requested. RequestRecourceID keeps that value even if
            // ResourceId is changed later.
            RequestRecourceID = ResourceId;
            LocalFloder = localFloder;
            Platform = platform;
            UnityVersion = unityVersion;
            VrLifeCategory = vrLifeCategory;
            Id = id;
            Url = "";
            Lod = lod;
            ResStyle = resStyle;
            ExactMatch = exactMatch;
            logoModel = null;
        }
        public string Id { get; set; }
        public string TaskID { get; set; }
        public string ResourceId { get; set; }
        internal string RequestRecourceID { get; set; }
        public FileType FileType { get; set; }
        public string Platform { get; set; }
        public string UnityVersion { get; set; }
        public string VrLifeCategory { get; set; }
        public ResStyle ResStyle { get; set; }
        public string LocalFloder { get; set; }
        public string Url { get; set; }
        public string LocalPath { get; set; }
        public string Version { get; set; }
        public string Code { get; set; }
        public LogoModel logoModel { get; set; }
        /// <summary>
        /// The local file name is the request Id plus the extension taken from Url, e.g. Id abc
        /// with Url .../m.fbx gives abc.fbx.
        /// </summary>
        public string FileName
        {
            get { return Id + FileFormat; }
        }
        public string Error { get; set; }
        public LODValue Lod { get; set; }

        /// <summary>
        /// 是否精确匹配
        /// </summary>
        public bool ExactMatch { get; set; }
        /// <summary>
        /// 覆盖级别
        /// </summary>
        public string StrCoverage { get; set; }

        public string TenenID { get; set; }

        public string FullName
        {
            get
            {
                // Backslashes become slashes first, so the last-separator search works for either
                // path style.
                string filePath = Url.Replace("\\", "/");
                int _lastSlashIndex;
                if (filePath.Contains("&size="))
                {
                    int _lastIndex = filePath.LastIndexOf("&");
                    filePath = filePath.Substring(0, _lastIndex);
                }
                if (filePath.Contains("?ver="))
                {
                    int _lastIndex = filePath.LastIndexOf("?");
                    filePath = filePath.Substring(0, _lastIndex);
                }
                // With no slash, LastIndexOf gives -1, the index becomes 0, and the whole string
                // is returned.
                _lastSlashIndex = filePath.LastIndexOf("/") + 1;
                return filePath.Substring(_lastSlashIndex, filePath.Length - _lastSlashIndex);
            }
        }


        internal bool EqualsLogoModel(LogoModel other)
        {
            // A missing logo on either side is treated as a match, so requests without logos never
            // differ on it.
            if (other == null || logoModel == null)
            {
                return true;
            }

            if (logoModel.ResourceID == other.ResourceID &&
                logoModel.CameraPosition == other.CameraPosition &&
                logoModel.MultiLogoType == other.MultiLogoType &&
                logoModel.SizeValue == other.SizeValue)
            {
                return true;
            }

            return false;
        }

        public string FileFormat
        {
            get
            {
                // FullName has no slash left, so the first cut keeps the whole name. The extension
                // then starts at the first dot, so m.tar.gz gives .tar.gz, while a name with no
                // dot is returned whole.
                if (string.IsNullOrEmpty(FullName)) return "";
                int _lastDotIndex = System.Math.Max(FullName.LastIndexOf("/"), 0);
                string _fileName = FullName.Substring(_lastDotIndex, FullName.Length - _lastDotIndex);
                _lastDotIndex = System.Math.Max(_fileName.IndexOf("."), 0);
                var _fileFormat = _fileName.Substring(_lastDotIndex, _fileName.Length - _lastDotIndex);
                // Any query text still attached after a '?' is cut off.
                int index = _fileFormat.IndexOf('?');
                if (index != -1)
                    _fileFormat = _fileFormat.Remove(index);
                return _fileFormat;
            }
        }

        /// <summary>
        /// Reads the live value from the delegate on every access; nothing is cached.
        /// </summary>
        public double DownProgress
        {
            get
            {
                if (downloadProgress != null)
                {
                    return downloadProgress();
                }
                return 0;
            }
        }
    }
}

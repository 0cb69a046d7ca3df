/*
 * Turns download requests into local files. A request by resource GUID first fetches the
 * resource's metadata from the INDRService, then picks a storage location from it: a thumbnail or
 * preview entry for logos, or a matching asset for other files. It then builds a full URL on the
 * shared host, while a request by URL skips the lookup. Each new request is kept in
 * DownloadingTaskList, and a later request matching a pending one by resource or by URL only
 * attaches its callback to that entry, so one transfer serves both. The transfer runs through
 * CSService and is registered with DownloadQueueMgr; on completion or on a failure after
 * registration the entry leaves the list and the attached callbacks get a DownloadData, which
 * carries an error code on most failure paths. Init must run before any download, since it creates
 * the service reference and the task list.
 */
using SolvaRel.Service;
using System;
using System.Collections.Generic;
using UnityEngine;
using SolvaRel.Service.Query;
using GarreLor;
using SolvaRel.Service.Protocol;
using System.Text.RegularExpressions;

namespace GarreLor
{
    // 资源下载类
    internal class DownloadMgr
    {
        /// <summary>
        /// Signature of completion callbacks; requests merged into one pending entry are combined
        /// with += into a single multicast callback, so each caller's delegate runs when that one
        /// transfer ends.
        /// </summary>
        public delegate void DownloadFinished(DownloadData data);
        public delegate void DownloadListFinished(List<DownloadData> datas);
        bool isInit = false;
        /// <summary>
        /// Static, so a host set through any instance is what the static GetRealDownUrl and
        /// GetFullUri use for every later URL.
        /// </summary>
        static string CsHost;

        INDRService _downloadApi;

        /// <summary>
        /// Requests whose metadata lookup or transfer is still pending; searched to merge
        /// duplicates, and each entry is removed just before its result is delivered. Null until
        /// Init has run.
        /// </summary>
        List<DownloadInfo> DownloadingTaskList = null;
        static private DownloadMgr instance;

        //获取可访问的下载地址
        public static Uri GetFullUri(string relativeUrl)
        {
            // Passes an empty version, so the query ends in '?ver=' with no value; see
            // GetRealDownUrl for how the path is rebuilt.
            return new Uri(GetRealDownUrl(relativeUrl, string.Empty));
        }

        #region 初始化

        public void Init(string csHost)
        {
            // Only the first call takes effect; later calls keep the original host, so switching
            // hosts goes through SetInit.
            if (!isInit)
            {
                isInit = true;
                CsHost = csHost;
                _downloadApi = SolvaRel.Main.Context.Instance.GetService<INDRService>();
                // 下载列表初始化
                DownloadingTaskList = new List<DownloadInfo>();
            }           
        }
        //主要是CS可实时切换地址使用
        public void SetInit(string csHost)
        {
            // The host is replaced only when the new value is non-empty and differs from the
            // current one; an empty value keeps the current host.
            if (CsHost.CompareTo(csHost) != 0 && !string.IsNullOrEmpty(csHost))
            {
                CsHost = csHost;
            }
        }

        /// <summary>
        /// Reads and writes the service's own value, so Init must have run first or _downloadApi is
        /// still null.
        /// </summary>
        public int RequestTimeout
        {
            get { return _downloadApi.RequestTimeout;}
            set { _downloadApi.RequestTimeout = value;}
        }
        #endregion 初始化

        /// <summary>
        /// Direct pass-through to the service: no task tracking, merging or URL building happens
        /// for metadata calls.
        /// </summary>
        public void GetMeta(string resourceId, string tenant, string container, Action<VelnoTix, string> onCompleted)
        {
            _downloadApi.GetMeta(resourceId, tenant, container, onCompleted);
        }

        public void GetMetas(List<string> resourceIds, string tenant, string container, Action<List<VelnoTix>, List<BatchMetasRequestError>, string> finished)
        {
            _downloadApi.GetMetas(resourceIds, tenant, container, finished);
        }
        //下载Logo
        public void DownloadLogoByGuid (DownLoadLogoData logoInfo, string localFloder, DownloadFinished finished)
        {
            // The logo model supplies the GUID, tenant and coverage; FileType.Logo later routes
            // URL selection to the thumbnail/preview branch, where the model's ImageSizeValue sets
            // the size suffix.
            DownloadInfo downloadInfo = new DownloadInfo(logoInfo.taskID, logoInfo.Id, logoInfo.logoModel.ResourceID, localFloder);
            downloadInfo.FileType = FileType.Logo;
            downloadInfo.logoModel = logoInfo.logoModel;
            downloadInfo.StrCoverage = logoInfo.logoModel.StrCoverage;
            downloadInfo.TenenID = logoInfo.logoModel.Tenant_Id;//tentanid
            GetAssetByGuid(downloadInfo, finished,logoInfo.logoModel.ImageSizeValue);
        }

        // 下载资源
        public void DownloadAssetByGuid(string taskID, string id, DownloadModel model, string localFloder, DownloadFinished finished)
        {
             // The metadata lookup sends RequestResourceID, while the GUID check and the not-found
             // message use ResourceId. The Size80 passed below is read only on the logo branch, so
             // it has no effect for asset downloads.
             DownloadInfo downloadInfo = new DownloadInfo(taskID, id, model.ResourceId, localFloder, model.VrLifeCategory, string.Empty, string.Empty, model.Lod, model.resStyle, model.ExactMatch);            
             downloadInfo.StrCoverage = model.StrCoverage;
             downloadInfo.TenenID = model.Tenant_Id;//tentanid
             downloadInfo.RequestRecourceID = model.RequestResourceID;
             GetAssetByGuid(downloadInfo, finished, ImageSize.Size80); 
        }
        // 下载资源
        public void DownloadByUrl(string taskID, string id, string url, string localFloder, DownloadFinished finished, ResStyle resStyle = ResStyle.NONE)
        {
            DownloadInfo downloadInfo = new DownloadInfo(id);
            downloadInfo.FileType = FileType.UnKnow;
            downloadInfo.LocalFloder = localFloder;
            // An empty URL or folder fails at once, before the task list is touched, and the
            // callback runs synchronously inside this call.
            if (string.IsNullOrEmpty(url))
            {
                downloadInfo.downloadProgress = () => { return 1; };
                downloadInfo.Error = "url不正确, url:" + url;
                if (finished != null)
                {
                    DownloadData data = new DownloadData(id, url, LODValue.LOD0, string.Empty, string.Empty, downloadInfo.Error, resStyle);
                    data.ErrorCode = ResFactoryErrorCode.ParameterError;
                    data.TaskID = taskID;
                    finished(data);
                }
                return;
            }
            if (string.IsNullOrEmpty(localFloder))
            {
                downloadInfo.downloadProgress = () => { return 1; };
                downloadInfo.Error = "文件不存在";
                if (finished != null)
                {
                    DownloadData data = new DownloadData(id, url, LODValue.LOD0, string.Empty, string.Empty, downloadInfo.Error, resStyle);
                    data.TaskID = taskID;
                    finished(data);
                }
                return;
            }

            downloadInfo.Url = url;
            downloadInfo.ResourceId = string.Empty;
            downloadInfo.Version = string.Empty;
            downloadInfo.TaskID = taskID;
            // A pending request with the same URL takes over this caller's callback and progress
            // delegate, and no second transfer starts.
            for (int i = 0; i < DownloadingTaskList.Count; i++)
            {
                if (downloadInfo.IsSameUrl(DownloadingTaskList[i]))
                {
                    DownloadingTaskList[i].DownloadFinishCallback += finished;
                    DownloadingTaskList[i].downloadProgress += downloadInfo.downloadProgress;
                    return;
                }
            }
            downloadInfo.LocalPath = downloadInfo.LocalFloder + downloadInfo.FileName;
            string filename = downloadInfo.FileName;
            // The file name is cut at its last '?', so a FileName of 'a.png?ver=3' is saved as
            // LocalFloder + 'a.png'; this replaces the LocalPath assigned just above.
            if (filename.Contains("?"))
            {
                int endindex = filename.LastIndexOf("?");
                filename = filename.Substring(0, endindex);
            }
            downloadInfo.LocalPath = downloadInfo.LocalFloder + filename;
            downloadInfo.DownloadFinishCallback = finished;
            // Added before the transfer starts, so a request arriving while it runs is merged into
            // it.
            DownloadingTaskList.Add(downloadInfo);
            DownLoadAsset(downloadInfo, (DownloadData data) =>
            {
                // Removed before callbacks run, so a callback that requests the same URL again
                // starts a new transfer instead of joining this finished one.
                DownloadingTaskList.Remove(downloadInfo);
                downloadInfo.DownloadFinishCallback?.Invoke(data);
            });
        }

        public void StopAllDownloadTask()
        {
            // Works on the queue manager only; DownloadingTaskList is not changed here.
            DownloadQueueMgr.Instance.AbortAllTasks();
        }

        private void GetAssetByGuid(DownloadInfo downloadInfo, DownloadFinished finished, ImageSize imageSize)
        {
            // A ResourceId that is not a bare GUID, or an empty folder, fails at once with
            // ParameterError and the task list is untouched.
            if (!IsGuid(downloadInfo.ResourceId) || string.IsNullOrEmpty(downloadInfo.LocalFloder))
            {
                downloadInfo.Error = "本地文件参数缺失";
                downloadInfo.downloadProgress = () => { return 1; };
                if (finished != null)
                {
                    DownloadData data = new DownloadData(downloadInfo.Id, downloadInfo.ResourceId, downloadInfo.Lod, downloadInfo.Version, downloadInfo.LocalPath, downloadInfo.Error, downloadInfo.ResStyle);
                    data.ErrorCode = ResFactoryErrorCode.ParameterError;
                    data.TaskID = downloadInfo.TaskID;
                    finished(data);
                }
                return;
            }

            downloadInfo.Platform = UtilityMethod.GetPlatform();
            // A 'WINDOWS' platform is stored as 'pc'; platform and Unity version later feed the
            // asset choice in GetAssetStorage.
            if (downloadInfo.Platform.CompareTo("WINDOWS") == 0)
            {
                downloadInfo.Platform = "pc";
            }
            downloadInfo.UnityVersion = UtilityMethod.GetUnityVersion();

            // An empty category becomes the NONE name, which later marks that the category found
            // in the metadata should be adopted.
            if (string.IsNullOrEmpty(downloadInfo.VrLifeCategory))
            {
                downloadInfo.VrLifeCategory = FileCategory.NONE.ToString();
            }
            // Merging runs after the defaults above are filled in, so the stored and incoming
            // entries are compared with the same filled-in values.
            for (int i = 0; i < DownloadingTaskList.Count; i++)
            {
                if (downloadInfo.IsSameResource(DownloadingTaskList[i]))
                {
                    DownloadingTaskList[i].DownloadFinishCallback += finished;
                    DownloadingTaskList[i].downloadProgress += downloadInfo.downloadProgress;
                    return;
                }
            }
            downloadInfo.DownloadFinishCallback = finished;
            DownloadingTaskList.Add(downloadInfo);
            // Everything after this point runs inside the service's callback, so callers get their
            // result from there rather than from this call.
            _downloadApi.GetMeta(downloadInfo.RequestRecourceID, downloadInfo.TenenID, downloadInfo.StrCoverage, (SolvaRel.Service.VelnoTix info, string error) =>
            {
                // No metadata, no assets or a reported error all end as NetError; the service's
                // error text is kept when present, otherwise a fixed message is used.
                if (info==null || info.Assets == null || !string.IsNullOrEmpty(error))
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        downloadInfo.Error = error;                        
                    }
                    else
                    {
                        downloadInfo.Error = "网络请求出错（可能原因：传入的GUID在NDR上找不到或者网络连接有问题）";
                    }
                    downloadInfo.downloadProgress = () => { return 1; };
                    DownloadingTaskList.Remove(downloadInfo);
                    if (downloadInfo.DownloadFinishCallback != null)
                    {
                        DownloadData data = new DownloadData(downloadInfo.Id, downloadInfo.ResourceId, downloadInfo.Lod, downloadInfo.Version, downloadInfo.LocalPath, downloadInfo.Error, downloadInfo.ResStyle, false, downloadInfo.Platform, downloadInfo.VrLifeCategory);
                        data.ErrorCode = ResFactoryErrorCode.NetError;
                        data.TaskID = downloadInfo.TaskID;
                        downloadInfo.DownloadFinishCallback(data);
                    }
                    return;
                }
                string url = "";
                // Logos prefer the metadata thumbnail location; without one, the preview
                // dictionary is searched with a key built from the logo model.
                if (downloadInfo.FileType == FileType.Logo)
                {
                    string Thumbnail = String.Empty;
                    if (info.Thumbnail != null)
                        Thumbnail = info.Thumbnail.Location;
                    if (!String.IsNullOrEmpty(Thumbnail))
                        url = Thumbnail;
                    else
                        url = GetUrlPathByPreviewInfo(info.GetPreview(), downloadInfo.logoModel, imageSize);

                    Debug.Log("Logo:" + url);
                }
                else 
                {
                    string fileCategory = string.Empty;
                    QUANONEXAsset asset = null;
                    // GetAssetStorage chooses the storage entry from category, platform, Unity
                    // version, LOD, style and the exact-match flag, and returns the chosen asset's
                    // category through fileCategory.
                    url = UtilityMethod.GetAssetStorage(info, downloadInfo.VrLifeCategory, downloadInfo.Platform, downloadInfo.UnityVersion, downloadInfo.Lod, downloadInfo.ResStyle, downloadInfo.ExactMatch, out fileCategory, out asset);
                    Debug.Log("{" + string.Format("{0}", asset) + "}");
                    // When the caller gave no category (still the NONE name), the category of the
                    // matched asset is adopted so the entry carries it from here on.
                    if (!string.IsNullOrEmpty(url) && downloadInfo.VrLifeCategory == FileCategory.NONE.ToString())
                    {
                        downloadInfo.VrLifeCategory = fileCategory;
                    }
                }

                // No usable location ends as ResourceNotFound; the message names the parameters
                // that failed to match.
                if (string.IsNullOrEmpty(url))
                {
                    string urlErro = "";
                    if (downloadInfo.FileType == FileType.Logo)
                    {
                        urlErro = string.Format("找不到指定资源文件 ID = {0}, Camera = {1}, LOD = {2}, LogoType = {3}", downloadInfo.ResourceId, downloadInfo.logoModel.CameraPosition.ToString(), downloadInfo.logoModel.SizeValue.ToString(), downloadInfo.logoModel.MultiLogoType.ToString());
                        MyDebug.Log("(下载过程中，GUID在NDR上的解析)LogoModel 传入的LogoType，CameraPos, LodValue 三个参数匹配不到NDR上的记录！（可能原因：组合的参数不在规定内，或NDR上还未上传相应缩略图）", LogType.Error);
                    }
                    else
                    {
                        urlErro = string.Format("(下载过程中，GUID在NDR上的解析)找不到指定资源文件 ID = {0}, File = {1}, LOD = {2}, Style = {3}", downloadInfo.ResourceId, downloadInfo.VrLifeCategory, downloadInfo.Lod, downloadInfo.ResStyle);
                        MyDebug.Log(urlErro, LogType.Error);
                    }
                    
                    downloadInfo.Error = urlErro;
                    downloadInfo.downloadProgress = () => { return 1; };
                    DownloadingTaskList.Remove(downloadInfo);
                    if (downloadInfo.DownloadFinishCallback != null)
                    {
                        DownloadData data = new DownloadData(downloadInfo.Id, downloadInfo.ResourceId, downloadInfo.Lod, downloadInfo.Version, downloadInfo.LocalPath, downloadInfo.Error, downloadInfo.ResStyle, false, downloadInfo.Platform, downloadInfo.VrLifeCategory);
                        data.ErrorCode = ResFactoryErrorCode.ResourceNotFound;
                        data.TaskID = downloadInfo.TaskID;
                        downloadInfo.DownloadFinishCallback(data);
                    }
                    return;
                }
                // The metadata version becomes the '?ver=' value, so a new version gives a
                // different URL.
                string location = GetRealDownUrl(url, info.Version);

                MyDebug.Log("下载地址 = " + location, LogType.Warning);
                downloadInfo.Url = location;
                downloadInfo.Version = info.Version;
                // LocalPath is set only now, after Url and Version are filled in.
                downloadInfo.LocalPath = downloadInfo.LocalFloder + downloadInfo.FileName;
                Debug.Log(downloadInfo.LocalPath);
                DownLoadAsset(downloadInfo, (DownloadData data) =>
                {
                    DownloadingTaskList.Remove(downloadInfo);
                    downloadInfo.DownloadFinishCallback?.Invoke(data);
                });
            });               
        }

        private void DownLoadAsset(DownloadInfo downloadInfo, DownloadFinished finished)
        {
            // Adapts the transfer's string result to DownloadData: a non-empty message gives a
            // DownLoadError result carrying only task ID, id and text, while an empty one builds
            // the result from the whole DownloadInfo.
            Action<string> callback = (string ErrorMsg) =>
            {
                if (!String.IsNullOrEmpty(ErrorMsg) && finished != null)
                {
                    DownloadData data = new DownloadData();
                    data.TaskID = downloadInfo.TaskID;
                    data.Id = downloadInfo.Id;
                    data.Error = ErrorMsg;
                    data.ErrorCode = ResFactoryErrorCode.DownLoadError;
                    finished(data);
                }
                else
                {
                    DownloadData data = new DownloadData(downloadInfo);
                    finished(data);
                }
            };

            // The returned handle is registered under the task ID and id, which is how
            // StopAllDownloadTask can abort it through DownloadQueueMgr.
            var download = CSService.Instance.Download(downloadInfo, downloadInfo.LocalPath, callback);
            DownloadQueueMgr.Instance.AddCsHttpRequest(downloadInfo.TaskID, downloadInfo.Id, download);
        }
        /// <summary>
        /// Builds host + '/v0.1/static/' + the location without its first path segment, placing
        /// '?ver=' + time before any '&amp;size=' part. With time 'v2', 'a/b/c.png' gives
        /// host/v0.1/static/b/c.png?ver=v2 and 'a/b/c.png&amp;size=80' gives
        /// host/v0.1/static/b/c.png?ver=v2&amp;size=80. A location with no '/' is kept whole, since
        /// IndexOf returns -1 and the cut starts at 0.
        /// </summary>
        internal static string GetRealDownUrl (string location,string time)
        {
            string realDownUrl = "";
            string strtime = "?ver=" + time;
            string strsize = "&size=";
            if (location.Contains(strsize))
            {
                string strtemp = location.Substring(location.IndexOf(strsize));
                string destrTemp = strtime + strtemp;
                location = location.Replace(strtemp, destrTemp);
                realDownUrl = GetCsHost() + "/v0.1/static/" + location.Substring(location.IndexOf("/") + 1);
            }
            else
            {
                realDownUrl = GetCsHost() + "/v0.1/static/" + location.Substring(location.IndexOf("/") + 1) + strtime;
            }
            return realDownUrl;
        }
        private static string GetCsHost()
        {
            // The host set by Init and SetInit.
            return CsHost;
        }
        /// <summary>
        /// Maps the logo model to a preview key using enum names: Preview with size and camera
        /// gives 'Preview_&lt;camera&gt;_&lt;size&gt;', Thumb with size and no camera gives
        /// 'Thumb_&lt;size&gt;', and with neither size nor camera PartResPreview gives 'png' and
        /// GIF gives 'GIF'. Any other combination returns an empty URL.
        /// </summary>
        private string GetUrlPathByPreviewInfo(IReadOnlyDictionary<string, string> preview_info,LogoModel logoModel,ImageSize imageSize)
        {
            string separator = "_";
            string key = "";
            if (logoModel.SizeValue != LogoSize.NONE && logoModel.CameraPosition != CameraPos.NONE && logoModel.MultiLogoType == LogoType.Preview)
            {
                key = logoModel.MultiLogoType.ToString() + separator + logoModel.CameraPosition.ToString() + separator + logoModel.SizeValue.ToString();
            }
            else if (logoModel.SizeValue != LogoSize.NONE && logoModel.CameraPosition == CameraPos.NONE && logoModel.MultiLogoType == LogoType.Thumb)
            {
                key = logoModel.MultiLogoType.ToString() + separator + logoModel.SizeValue.ToString();
            }
            else if (logoModel.SizeValue == LogoSize.NONE && logoModel.CameraPosition == CameraPos.NONE && logoModel.MultiLogoType != LogoType.Preview && logoModel.MultiLogoType != LogoType.Thumb)
            {
                // Other logo types in this branch leave the key empty, which GetLogoUrlByPreview
                // turns into an empty result.
                if (logoModel.MultiLogoType == LogoType.PartResPreview)
                {
                    key = "png";
                }
                else if (logoModel.MultiLogoType == LogoType.GIF)
                {
                    key = LogoType.GIF.ToString();
                }
            }
            else
            {
                return "";
            }
            return GetLogoUrlByPreview(preview_info, key, ImageSizeModel.GetImageSize(imageSize));
        }

        private string GetLogoUrlByPreview(IReadOnlyDictionary<string, string> preview_info, string key, string imagesize)
        {
            string url = "";
            if (string.IsNullOrEmpty(key) || preview_info == null)
            {
                return url;
            }
            // A missing key leaves url null (TryGetValue's out default), which the caller's
            // IsNullOrEmpty check treats as not found; a found URL without 'size=' gets the
            // image-size string appended.
            if (preview_info.TryGetValue(key, out url))
            {
                if (!url.Contains("size="))
                {
                    url += imagesize;
                }
            }
            return url;
        }

        //resource_id正则验证
        private static bool IsGuid(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            // Accepts only the bare 8-4-4-4-12 hex form in either letter case, for example
            // '0a1b2c3d-0000-1111-2222-333344445555'; braces or surrounding spaces fail.
            Match result = Regex.Match(str, @"^[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}$", RegexOptions.IgnoreCase);
            return result.Success;
        }
    }
}

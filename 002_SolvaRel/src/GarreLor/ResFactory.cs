/*
 * Fronts resource download, local file caching, Unity asset loading and cache import/export behind
 * one lazily created singleton MonoBehaviour. Init reads the configuration through
 * InitConfiguration, settles the cache path and sets up ResFileMgr and LocalFileCacheMgr, and most
 * other calls assume it has run. Download methods create a task ID and a per-item ID, register
 * them with DownloadQueueMgr, then hand the work to ResFileMgr with wrapped callbacks that report
 * final progress through ProgressCheck. Load methods resolve a local path through ResFileMgr and
 * pass a LoadData to ResloaderMgr. Local save, import and export calls register progress callbacks
 * in copyProgressDic, which Update polls every frame. The isOver flag on LocalFileCacheMgr is
 * reset when such a call starts and set in its completion callback.
 */
using System;
using System.Net.Sockets;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Cysharp.Threading.Tasks;
using System.Security.Cryptography;
using SolvaRel.Service;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace GarreLor
{
    /// <summary>
    /// The attribute only raises a compile-time warning pointing callers to SolvaRel; every member
    /// below still runs as written.
    /// </summary>
    [Obsolete("class ResFactory has been deprecated. Use SolvaRel instead.")]
    public class ResFactory : MonoBehaviour
    {
        //代理列表，记录传入导出进度的代理
        Dictionary<string, Action<float>> copyProgressDic = new Dictionary<string, Action<float>>();
        /// <summary>
        /// Created in Awake and used by nearly every download, path lookup and cache method. Its
        /// _cacheMgr is handed to _localFileCacheMgr in Init and again in ResetCachePath, so both
        /// managers work on the same cache.
        /// </summary>
        internal ResFileMgr _fileMgr;
        /// <summary>
        /// Backing field for Instance. Only the Instance getter assigns it, so a ResFactory
        /// component created any other way is not the one Instance returns.
        /// </summary>
        private static ResFactory instance;
        /// <summary>
        /// Runs the local save, import and export copy tasks. Update ticks it every frame and reads
        /// copy progress from it; if it is null, Update logs once and then stops doing anything for
        /// the life of the object.
        /// </summary>
        private LocalFileCacheMgr _localFileCacheMgr;
        /// <summary>
        /// Holds what Init reads from the configuration plus the values set later: cache path,
        /// database name, offline flag, both hosts and the AK/SK key mark. GetEnv and the host
        /// getters read from here.
        /// </summary>
        private InitConfiguration _initInfo;
        //路径
        //StreamingAssets/ThirdPlugins/  存储AB的路径 
        //StreamingAssets/{ModuleName}/{prefabName}.ab  录制SDK中目前存储AB的方式（以及当前ND工具中想要存储AB的方式）
        //打包文件中的ab 存储路径
        const string ThirdPluginsPath = "ThirdPlugins";
        //后缀
        const string ResourceABPackage = ".ab";
        const string ResourcePrefabPackage = ".prefab";
        /// <summary>
        /// Alternate bundle suffix. The path helpers swap ".ab" for it when no ".ab" file is found,
        /// and GetAssetName treats either suffix as a bundle name.
        /// </summary>
        const string ResourceAseBundlePackage = ".assetbundle";
        //新建数组用来记录循环过程中产生的ID
        List<string> copyTaskIDs = new List<string>();
        /// <summary>
        /// 访问实例 首次获取会生成一个实例
        /// </summary>
        public static ResFactory Instance
        {
            // Lazy creation: the first read builds a GameObject and adds the component. Unity runs
            // Awake inside AddComponent on an active object, so the managers exist before the
            // getter returns.
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("ResFactory").AddComponent<ResFactory>();
                    // Keeps the object across scene loads. If it were destroyed, OnDestroy would
                    // close the cache and clear isInit, and the next Instance read would build a
                    // fresh, uninitialised object.
                    DontDestroyOnLoad(instance.gameObject);
                }
                return instance;
            }
        }
        /// <summary>
        /// 创建内部管理对象
        /// </summary>
        private void Awake()
        {
            // Only constructs the managers. Nothing is configured or downloadable until Init
            // succeeds.
            _fileMgr = new ResFileMgr();
            _localFileCacheMgr = new LocalFileCacheMgr();
            _initInfo = new InitConfiguration();
        }
        /// <summary>
        /// 销毁进程
        /// </summary>
        void OnDestroy()
        {
            // Closes the cache through ResFileMgr before clearing isInit, so a later Init on
            // another instance starts from a closed cache.
            CloseCache();
            isInit = false;
        }
        //每帧获取资源请求列表，并返回
        void Update()
        {
            // Latched guard. Once set below, every later frame returns at once, so a missing local
            // cache manager is reported only one time.
            if (bResFactoryNull)
            {
                return;
            }
            if (null == _localFileCacheMgr)
            {
                Debug.LogError("当前使用有问题，请重新开工程！！！ （或）资源工厂未成功初始化，请检查资源工厂初始化！！！");
                bResFactoryNull = true;
                return;
            }
            // Runs once per frame in this order: the local file cache manager's own tick, work
            // queued for the main thread, then the network speed sample. Only after that are copy
            // progress callbacks dispatched.
            _localFileCacheMgr.Update();
            MainThreadTaskManager.Instance.UpdateWork();
            //执行
            NetSpeedCalculate.Instance.NetSpeedUpdate();
            // Dispatches progress for local save, import and export tasks, keyed by the copy ID
            // created when each task started.
            if (copyProgressDic.Count != 0)
            {
                // The keys are copied out first because entries are removed inside the loop below,
                // and removing from a Dictionary while it is being enumerated throws
                // InvalidOperationException.
                foreach (KeyValuePair<string, Action<float>> pair in copyProgressDic)
                {
                    copyTaskIDs.Add(pair.Key);
                }
                for (int i = 0; i < copyTaskIDs.Count; i++)  //根据id处理
                {
                    // Indexing by key is safe here: keys come from this frame's snapshot, and only
                    // this loop removes entries, each at most once per index.
                    Action<float> task = copyProgressDic[copyTaskIDs[i]];   //获取action
                    if (task != null)   //执行action
                    {
                        // The callback gets the current fraction each frame, for example 0.25 and
                        // then 0.6. A task that reports 1 is removed right after this call, so its
                        // listener sees 1 exactly once.
                        task(_localFileCacheMgr.GetCopyProgress(copyTaskIDs[i]));
                        //如果进度满了，删除代理
                        if (_localFileCacheMgr.GetCopyProgress(copyTaskIDs[i]) >= 1)
                        {
                            if (copyProgressDic.ContainsKey(copyTaskIDs[i]))
                            {
                                copyProgressDic[copyTaskIDs[i]] = null;
                                // The value is set to null before removal, so the entry cannot be
                                // called again even if the removal is skipped.
                                copyProgressDic.Remove(copyTaskIDs[i]);     //移除执行完成的代理
                            }
                        }
                        //保险，防止进度归零情况下会不继续执行。(已完成状态下进度为归零则执行代理)
                        if (_localFileCacheMgr.isOver)
                        {
                            // isOver is a single flag shared by every copy task. When it is true,
                            // every listener still in the dictionary gets a final 1 this frame and
                            // is removed, whatever its own progress reads.
                            if (copyProgressDic.ContainsKey(copyTaskIDs[i]))
                            {
                                task(1);
                                copyProgressDic[copyTaskIDs[i]] = null;
                                copyProgressDic.Remove(copyTaskIDs[i]);
                            }
                        }
                    }
                }
            }
            // Cleared every frame so the next frame rebuilds the snapshot from whatever remains in
            // the dictionary.
            copyTaskIDs.Clear();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="cachePath">缓存路径</param>
        /// <param name="isOffline">是否离线访问</param>
        /// <param name="dbName">数据库名字，只是影响数据库名字，不影响缓存位置</param>
        public void Init(string cachePath, bool isOffline = false, string dbName = "ResManagerCache", int fiddlerPort = 0)
        {
            // A second call only logs a warning and returns. The cache path, offline flag,
            // database name and port passed the second time are ignored.
            if (isInit)
            {
                MyDebug.Log("ResFactory 已被初始化", LogType.Warning);
                return;
            }
            // If the configuration cannot be read, Init returns without a message of its own and
            // isInit stays false, so IsInit reports failure.
            if (!_initInfo.ReadDataFromConfig())
            {
                return;
            }
            // Exact, case-sensitive match on the text "false". Any other value, including "False",
            // takes the configured cache folder and ignores the cachePath argument.
            if (_initInfo.IsUseConfigCache.Equals("false"))
            {
                if (string.IsNullOrEmpty(cachePath))
                {
                    MyDebug.Log("缓存地址不能为空", LogType.Error);
                    return;
                }
                // The caller's path is used only in this branch and must be non-empty. An empty
                // path ends Init with isInit still false.
                _initInfo.CachePath = cachePath;
            }
            else
            {
                _initInfo.CachePath = _initInfo.ConfigCache;
            }
            // Normalised before use: backslashes become forward slashes and a trailing slash is
            // added, so "D:\Cache" becomes "D:/Cache/". Only an empty input yields an empty
            // result, and that stops Init.
            _initInfo.CachePath = CheckCachePath(_initInfo.CachePath);
            if (string.IsNullOrEmpty(_initInfo.CachePath))
            {
                return;
            }
            _initInfo.DbName = dbName;
            _initInfo.IsOffline = isOffline;
            // The hosts come from the configuration just read, not from arguments. The dbName only
            // names the database file and does not move the cache.
            _fileMgr.Init(_initInfo.CsHost, _initInfo.ServerHost, _initInfo.CachePath, dbName, fiddlerPort);
            _fileMgr.IsOffline = isOffline;
            // Exact text match again: "false" disables update checks and "true" enables them. Any
            // other value, such as "False", is logged and treated as true.
            if (_initInfo.IsNeedCheckUpdate.Equals("false"))
            {
                _fileMgr.IsCheckUpdate = false;
            }
            else if (_initInfo.IsNeedCheckUpdate.Equals("true"))
            {
                _fileMgr.IsCheckUpdate = true;
            }
            else
            {
                MyDebug.Log("配置文件 isNeedCheckUpdate  参数有问题（只为true/false）:::" + _initInfo.IsNeedCheckUpdate + "__传入非（true/false）字段都默认true", LogType.None);
                _fileMgr.IsCheckUpdate = true;
            }
            // Bound after _fileMgr.Init has run with the final cache path, so the local file cache
            // manager shares the file manager's cache manager.
            _localFileCacheMgr.SetFileCacheMgr(_fileMgr._cacheMgr);
            // Applies the configured download thread limit. SetMaxDownloadThread can change it
            // later.
            _initInfo.SetMaxThread();
            // Reached only when every step above succeeded. Each early return leaves the factory
            // uninitialised.
            isInit = true;
        }

        public void SetResRepo(string resourceId, QUANONEXRepo repo)
        {
            // Indexer assignment, so a second repo for the same resourceId replaces the first
            // rather than throwing.
            TenantInfoMgr.Instance.resRepos[resourceId] = repo;
        }

        /// <summary>
        /// 设置使用者的租户ID，用于走同租户的访问
        /// </summary>
        /// <param name="TenantID">租户ID</param>
        /// <param name="AK">AK</param>
        /// <param name="SK">SK</param>
        [Obsolete("该接口已弃用，请使用通过读取配置文件修改修改信息的接口：ChangeEnv(string jsonKey)")]
        public void SetAKSK(string TenantID, string AK, string SK)
        {
            // All three values are required. If any one is empty, nothing changes and only a log
            // line is written.
            if (string.IsNullOrEmpty(TenantID) || string.IsNullOrEmpty(AK) || string.IsNullOrEmpty(SK))
            {
                MyDebug.Log("此次调用接口设置AK，SK等信息无效，不能传入空值", LogType.None);
                return;
            }
            var newTenant = new TenantInfoData(TenantID, AK, SK);
            TenantInfoMgr.Instance.SetTenantInfo(newTenant);
        }

        /// <summary>
        /// 设置使用者的租户ID，用于走同租户的访问
        /// </summary>
        /// <param name="TenantID">租户ID</param>
        [Obsolete("该接口已弃用，请使用通过读取配置文件修改修改信息的接口：ChangeEnv(string jsonKey)")]
        public void SetTenantID(string TenantID)
        {
            if (string.IsNullOrEmpty(TenantID))
            {
                MyDebug.Log("此次调用接口设置TenantID信息无效，不能传入空值", LogType.None);
                return;
            }
            // Writes the tenant ID straight into the shared tenant info and leaves the AK and SK
            // already stored there unchanged.
            TenantInfoMgr.Instance.tenantInfo.tenant_id = TenantID;
        }

        public bool IsInit()
        {
            // Logs on both branches. A true result also logs the cache path in use, so calling
            // this only for a check still produces log lines.
            if (isInit)
            {
                MyDebug.Log("ResFactory 已被初始化", LogType.Warning);
                MyDebug.Log("初始化缓存地址：" + _initInfo.CachePath, LogType.Warning);
                return true;
            }
            MyDebug.Log("ResFactory  还未初始化（或者初始化失败了），请调用初始化接口 Init（）", LogType.Error);
            return false;
        }

        /// <summary>
        /// 更改Csservice 和 Ndrservice的host地址
        /// </summary>
        /// <param name="jsonKey">配置文件中的key 正常传入dev/stg/prod</param>
        /// <returns></returns>
        public bool ChangeEnv(string jsonKey)
        {
            // The key selects an environment entry in the configuration. It is rejected only when
            // empty; whether the key exists is decided by SetProductInfo.
            if (string.IsNullOrEmpty(jsonKey))
            {
                MyDebug.Log("接口传入的jsonKey不能为空", LogType.Error);
                return false;
            }
            string host = "";
            string csHost = "";
            bool isSuccess = _initInfo.SetProductInfo(jsonKey, out host, out csHost);
            // Both hosts are replaced only when the lookup succeeds. On failure the previous hosts
            // stay in both _initInfo and the file manager.
            if (isSuccess)
            {
                _initInfo.CsHost = csHost;
                _initInfo.ServerHost = host;
                _fileMgr.SetInit(_initInfo.CsHost, _initInfo.ServerHost);
            }
            return isSuccess;
        }

        public InitConfiguration GetEnv()
        {
            // Logs when not initialised but still returns the current configuration rather than
            // null.
            if (!isInit)
            {
                MyDebug.Log("请先进行初始化操作", LogType.Error);
            }
            return _initInfo.GetCurrentConfig();
        }
        /// <summary>
        /// 外部接口调用，更改CS_Service的Host信息（实际上就是更改CS_Service文件中的serverHost）
        /// </summary>
        /// <param name="strCsHost"></param>
        [Obsolete("该接口已弃用，请使用通过读取配置文件修改修改信息的接口：ChangeEnv(string jsonKey)")]
        public void SetCsHost(string strCsHost)
        {
            if (string.IsNullOrEmpty(strCsHost))
            {
                MyDebug.Log("参数不能为空", LogType.Error);
                return;
            }
            // _fileMgr is created in Awake, so this check passes even before Init. In that case
            // the host is still recorded and pushed to the file manager.
            if (_fileMgr != null)
            {
                _initInfo.CsHost = strCsHost;  //记录新的csHost
                _fileMgr.SetInit(strCsHost, _initInfo.ServerHost);
            }
        }
        /// <summary>
        /// 设置NDR的地址
        /// </summary>
        /// <param name="strQuanonexHost"></param>
        [Obsolete("该接口已弃用，请使用通过读取配置文件修改修改信息的接口：ChangeEnv(string jsonKey)")]
        public void SetQUANONEXHost(string strQuanonexHost, string AkSkMark = "1")
        {
            // Besides the host, this switches the AK/SK key mark in both _initInfo and
            // TenantInfoMgr. The mark defaults to "1" when not given.
            if (string.IsNullOrEmpty(strQuanonexHost))
            {
                MyDebug.Log("参数不能为空", LogType.Error);
                return;
            }
            if (_fileMgr != null)
            {
                _initInfo.ServerHost = strQuanonexHost;
                _initInfo.AkSkKey = AkSkMark;
                TenantInfoMgr.Instance.SetAKkeySKkey(AkSkMark);
                _fileMgr.SetInit(_initInfo.CsHost, strQuanonexHost);
            }
        }

        /// <summary>
        /// These three getters return the values last written by the configuration read in Init,
        /// ChangeEnv or the Set*Host methods.
        /// </summary>
        public string GetCSHost()
        {
            return _initInfo.CsHost;
        }

        public string GetQUANONEXHost()
        {
            return _initInfo.ServerHost;
        }

        public string GetMarkKey()
        {
            return _initInfo.AkSkKey;
        }

        /// <summary>
        /// 是否校验更新
        /// </summary>
        /// <param name="isCheckUpdate">true 会校验更新   false 会不校验更新</param>
        public void IsCheckUpdate(bool isCheckUpdate)
        {
            // Init sets this flag from the configuration on every successful run, so a value set
            // before Init is overwritten.
            if (_fileMgr != null)
            {
                _fileMgr.IsCheckUpdate = isCheckUpdate;
                return;
            }
            MyDebug.Log("资源工厂还未初始化！！！", LogType.Warning);
        }

        /// <summary>
        /// 得到资源工厂是否检查资源更新的状态
        /// </summary>
        /// <returns></returns>
        public bool CurrentIsCheckUpdate()
        {
            if (_fileMgr != null)
            {
                // Returns the file manager's live flag, which may come from the configuration or
                // from IsCheckUpdate.
                return _fileMgr.IsCheckUpdate;
            }
            MyDebug.Log("资源工厂还未初始化！！！", LogType.Warning);
            return false;
        }

        /// <summary>
        /// 从服务器加载小图，如果本地存在并且无变化则直接读取本地的图片
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="finished"></param>
        /// <returns></returns>
        public string GetLogoFile(string resourceId, GetFileFinished finished = null, Action<DownloadProgress> progressAction = null, bool isAlwaysDown = false, ImageSize imageSize = ImageSize.Size80)
        {
            // Two GUIDs per request: taskID names the task in DownloadQueueMgr and is returned to
            // the caller for stop, pause and listener calls, while id names the single item inside
            // that task.
            string taskID = Guid.NewGuid().ToString();
            // Requested as a part preview with no camera position or logo size. Only imageSize and
            // isAlwaysDown vary per call.
            LogoModel model = new LogoModel(resourceId, LogoType.PartResPreview, CameraPos.NONE, LogoSize.NONE, imageSize, isAlwaysDown);
            DownLoadLogoData dLogo = new DownLoadLogoData(model, taskID);
            string id = Guid.NewGuid().ToString();
            dLogo.Id = id;
            // The task is registered with the queue before the file manager starts, so a progress
            // or status listener added with the returned taskID finds it.
            DownloadQueueMgr.Instance.AddDownLoadObject(taskID, id, ResType.LOGO, model, progressAction, InterFaceType.SingleDownLoad);
            _fileMgr.GetLogoFilePrivate(dLogo, new ResFileMgr.GetLogoFinished(delegate (DelegateLogoData finish)
            {
                // A null result from the file manager triggers neither the final progress report
                // nor the caller's callback.
                if (finish != null)
                {
                    // The final progress is settled from the result's error and the taskID before
                    // the caller's callback runs.
                    ProgressCheck.ProgressSingleGet(progressAction, finish.data.Error, taskID);
                    finished?.Invoke(finish.data);
                }
            }), progressAction);
            // The taskID is returned at once, whether or not the callback above has already fired.
            return taskID;
        }

        /// <summary>
        /// 获取一组小图
        /// </summary>
        /// <param name="resourceID"></param>
        /// <param name="finished"></param>
        /// <param name="isAlwaysDown">本地有图片  true:强制重新下载   false:不下载  （默认false）</param>
        /// <param name="imageSize">获取本地图片的路径，图片有多种尺寸可获取。</param>
        /// <param name="progressAction"></param>
        public string GetLogoFiles(List<string> resourceID, GetFilesFinished finished, ImageSize imageSize = ImageSize.Size80,
            bool isAlwaysDown = false, Action<float> progressAction = null)
        {
            // Null or empty input gets a null result, a progress value of 0 and an empty task ID,
            // and nothing is queued.
            if (resourceID == null || resourceID.Count == 0)
            {
                MyDebug.Log("传入参数不能为空", LogType.Error);
                if (finished != null)
                {
                    finished.Invoke(null);
                }
                if (progressAction != null)
                {
                    progressAction.Invoke(0);
                }
                return "";
            }
            // A single listTaskID covers the whole batch and goes into every DownLoadLogoData.
            // Each item also gets its own GUID, which keys its ResDownloadTask.
            string listTaskID = Guid.NewGuid().ToString();
            List<DownloadData> needDowns = new List<DownloadData>();
            List<ResDownloadTask> downloadTasks = new List<ResDownloadTask>();
            List<DownLoadLogoData> dLogo = new List<DownLoadLogoData>();
            for (int z = 0; z < resourceID.Count; z++)
            {
                LogoModel model = new LogoModel(resourceID[z], LogoType.PartResPreview, CameraPos.NONE, LogoSize.NONE, imageSize, isAlwaysDown);
                DownLoadLogoData dLogoModel = new DownLoadLogoData(model, listTaskID);
                string id = Guid.NewGuid().ToString();
                dLogoModel.Id = id;

                ResDownloadTask task = new ResDownloadTask(id);
                task.ResParamenterGet.resType = ResType.LOGO;
                task.ResParamenterGet.logoModel = model;
                downloadTasks.Add(task);
                dLogo.Add(dLogoModel);
            }
            // The queue gets a null progress callback here; the float progressAction goes to
            // GetLogoFilesBatch instead.
            DownloadQueueMgr.Instance.AddBatchDownLoad(listTaskID, downloadTasks, null, InterFaceType.BatchDownLoad);
            _fileMgr.GetLogoFilesBatch(listTaskID, dLogo, new ResFileMgr.GetLogosFinished(delegate (List<DelegateLogoData> callBack)
            {
                // Every item in the batch result goes to finished, whether it came from disk or
                // was downloaded.
                for (int i = 0; i < callBack.Count; i++)
                {
                    needDowns.Add(callBack[i].data);
                }
                if (finished != null)
                {
                    finished(needDowns);
                }
            }), progressAction);
            return listTaskID;
        }

        /// <summary>
        /// 获取一组小图
        /// </summary>
        /// <param name="resourceID"></param>
        /// <param name="localExist">本地已存在数据传出</param>
        /// <param name="needDownLoad"> 本地需重新下载数据传出</param>
        /// <param name="isAlwaysDown">本地有图片  true:强制重新下载   false:不下载  （默认false）</param>
        /// <param name="imageSize">获取本地图片的路径，图片有多种尺寸可获取。</param>
        /// <param name="progressAction"></param>
        public string GetLogoFiles(List<string> resourceID, GetFilesFinished localExist, GetFilesFinished needDownLoad, bool isAlwaysDown = false, ImageSize imageSize = ImageSize.Size80, Action<float> progressAction = null)
        {
            // For empty input, needDownLoad is called before localExist, each with null, then
            // progress gets 0 and the method returns "".
            if (resourceID == null || resourceID.Count == 0)
            {
                MyDebug.Log("传入参数不能为空", LogType.Error);
                if (needDownLoad != null)
                {
                    needDownLoad.Invoke(null);
                }
                if (localExist != null)
                {
                    localExist.Invoke(null);
                }
                if (progressAction != null)
                {
                    progressAction.Invoke(0);
                }
                return "";
            }
            string listTaskID = Guid.NewGuid().ToString();
            List<DownloadData> needDown = new List<DownloadData>();
            List<DownloadData> localDown = new List<DownloadData>();
            List<ResDownloadTask> downloadTasks = new List<ResDownloadTask>();
            #region
            // First pass, run before anything is queued: collects the items whose logo file is
            // already on disk.
            for (int i = 0; i < resourceID.Count; i++)
            {
                LogoModel model = new LogoModel(resourceID[i], LogoType.PartResPreview, CameraPos.NONE, LogoSize.NONE, imageSize, isAlwaysDown);
                string path = _fileMgr.GetLogoPathByModel(model);
                // A path counts only if the file is actually present; a recorded path with no file
                // behind it is skipped.
                if (path != null && File.Exists(path))
                {
                    string id = Guid.NewGuid().ToString();
                    // Local entries get a fresh GUID and carry only the resource ID, LOD0 and the
                    // path, with an empty version and no error.
                    DownloadData downModel = new DownloadData(id, resourceID[i], LODValue.LOD0, "", path, "", ResStyle.NONE, false);
                    downModel.TaskID = listTaskID;
                    localDown.Add(downModel);
                }
                // True only on the last index, so localExist fires once with the full local list.
                // With 3 IDs it fires at i = 2, and it fires with an empty list when none are
                // local.
                if (resourceID.Count - i == 1)
                {
                    if (localExist != null)
                    {
                        localExist.Invoke(localDown);
                    }
                }
            }

            #endregion
            List<DownLoadLogoData> dLogo = new List<DownLoadLogoData>();
            #region 历史版本
            // Second pass: every ID is queued again, including those already reported as local.
            // The batch itself sorts out what is fresh.
            for (int i = 0; i < resourceID.Count; i++)
            {
                LogoModel model = new LogoModel(resourceID[i], LogoType.PartResPreview, CameraPos.NONE, LogoSize.NONE, imageSize, isAlwaysDown);
                DownLoadLogoData dLogoModel = new DownLoadLogoData(model, listTaskID);
                string id = Guid.NewGuid().ToString();
                dLogoModel.Id = id;
                ResDownloadTask task = new ResDownloadTask(id);
                task.ResParamenterGet.resType = ResType.LOGO;
                task.ResParamenterGet.logoModel = model;
                downloadTasks.Add(task);
                dLogo.Add(dLogoModel);
            }
            DownloadQueueMgr.Instance.AddBatchDownLoad(listTaskID, downloadTasks, null, InterFaceType.BatchDownLoad);
            _fileMgr.GetLogoFilesBatch(listTaskID, dLogo, new ResFileMgr.GetLogosFinished(delegate (List<DelegateLogoData> callBack)
            {
                for (int i = 0; i < callBack.Count; i++)
                {
                    // Only entries not flagged isLocalNew are passed to needDownLoad, so an item
                    // reused from disk does not appear here.
                    if (!callBack[i].data.isLocalNew)
                    {
                        needDown.Add(callBack[i].data);
                    }
                }
                if (needDownLoad != null)
                {
                    needDownLoad(needDown);
                }
            }), progressAction);
            #endregion
            return listTaskID;
        }

        /// <summary>
        /// 获取单个多类型小图
        /// </summary>
        /// <param name="logoModel">小图模型</param>
        /// <param name="finished">获取完成回调</param>
        /// <param name="progressAction">下载进度回调</param>
        /// <returns>任务ID</returns>
        public string GetMultiLogoFile(LogoModel logoModel, GetLogoFinished finished, Action<DownloadProgress> progressAction = null)
        {
            // A null model ends at once with finished(null) and a progress object whose value
            // reads 0.
            if (logoModel == null)
            {
                MyDebug.Log("传入logoModel不能为空", LogType.Warning);
                finished?.Invoke(null);
                if (progressAction != null)
                {
                    DownloadProgress progress = new DownloadProgress(() => 0d);
                    progressAction.Invoke(progress);
                }
                return "";
            }
            string taskID = Guid.NewGuid().ToString();
            DownLoadLogoData logoInfo = new DownLoadLogoData(logoModel, taskID);
            string id = Guid.NewGuid().ToString();
            logoInfo.Id = id;
            DownloadQueueMgr.Instance.AddDownLoadObject(taskID, id, ResType.LOGO, logoModel, progressAction, InterFaceType.SingleDownLoad);
            _fileMgr.GetLogoFilePrivate(logoInfo, new ResFileMgr.GetLogoFinished(delegate (DelegateLogoData finish)
            {
                if (finish != null)
                {
                    ProgressCheck.ProgressSingleGet(progressAction, finish.data.Error, taskID);
                    // The result is copied onto the request object, so the DownLoadLogoData passed
                    // to finished is the one built above, now with the returned path, ID and
                    // error.
                    logoInfo.LocalPath = finish.data.LocalPath;
                    logoInfo.Id = finish.data.Id;
                    logoInfo.ErrorMsg = finish.data.Error;
                    finished?.Invoke(logoInfo);
                }
            }), progressAction);
            return taskID;
        }

        /// <summary>
        /// 获取一组多类型小图
        /// </summary>
        /// <param name="logoModels">小图模型列表</param>
        /// <param name="finished">获取完成回调</param>
        /// <param name="progressAction">下载进度回调</param>
        /// <returns>任务ID</returns>
        public string GetMultiLogoFiles(List<LogoModel> logoModels, GetLogosFinished finished, Action<float> progressAction = null)
        {
            // Same empty-input handling as the other batch calls: finished(null), progress 0 and
            // an empty task ID.
            if (logoModels == null || logoModels.Count == 0)
            {
                MyDebug.Log("传入LogoModel不能为空", LogType.Warning);
                finished?.Invoke(null);
                if (progressAction != null)
                {
                    progressAction.Invoke(0);
                }
                return "";
            }
            string listTaskID = Guid.NewGuid().ToString();
            List<DownLoadLogoData> needCallBack = new List<DownLoadLogoData>();
            List<ResDownloadTask> downloadTasks = new List<ResDownloadTask>();
            List<DownLoadLogoData> dLogo = new List<DownLoadLogoData>();
            for (int i = 0; i < logoModels.Count; i++)
            {
                DownLoadLogoData dLogoModel = new DownLoadLogoData(logoModels[i], listTaskID);
                string id = Guid.NewGuid().ToString();
                dLogoModel.Id = id;
                ResDownloadTask task = new ResDownloadTask(id);
                task.ResParamenterGet.resType = ResType.LOGO;
                task.ResParamenterGet.logoModel = logoModels[i];
                downloadTasks.Add(task);
                dLogo.Add(dLogoModel);
            }
            DownloadQueueMgr.Instance.AddBatchDownLoad(listTaskID, downloadTasks, null, InterFaceType.BatchDownLoad);
            _fileMgr.GetLogoFilesBatch(listTaskID, dLogo, new ResFileMgr.GetLogosFinished(delegate (List<DelegateLogoData> callBack)
            {
                for (int i = 0; i < callBack.Count; i++)
                {
                    // Each result is turned into a new DownLoadLogoData holding the model, the
                    // local path and the item ID, and the list is handed over in result order.
                    DelegateLogoData logoData = callBack[i];
                    DownLoadLogoData info = new DownLoadLogoData();
                    info.logoModel = logoData.logoModel;
                    info.LocalPath = logoData.data.LocalPath;
                    info.Id = logoData.data.Id;
                    needCallBack.Add(info);
                }
                finished?.Invoke(needCallBack);
            }), progressAction);
            return listTaskID;
        }

        /// <summary>
        /// 获取文件
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="finished"></param>
        /// <param name="isAlwaysDown">本地有文件  true:强制重新下载   false:不下载  （默认false）</param>
        public string GetAssetFile(string resourceId, GetFileFinished finished = null, Action<DownloadProgress> progressAction = null, bool isAlwaysDown = false, string category = "")
        {
            // Requests LOD0 with no style. The category narrows which cached entry matches.
            string taskID = Guid.NewGuid().ToString();
            DownloadModel model = new DownloadModel(resourceId, LODValue.LOD0, ResStyle.NONE, category);
            string id = Guid.NewGuid().ToString();
            model.Id = id;
            DownloadQueueMgr.Instance.AddDownLoadObject(taskID, id, ResType.FILE, model, progressAction, InterFaceType.SingleDownLoad);
            // isAlwaysDown is passed through, so true downloads again even if a cached copy
            // exists.
            _fileMgr.GetAssetFilePrivate(taskID, model, new ResFileMgr.GetFileFinished(delegate (DownloadData finish)
            {
                if (finish != null)
                {
                    ProgressCheck.ProgressSingleGet(progressAction, finish.Error, taskID);
                    finished?.Invoke(finish);
                }
            }), isAlwaysDown, progressAction);
            return taskID;
        }

        /// <summary>
        /// 通过资源服务中心获取文件（）
        /// </summary>
        /// <param name="resourceId">资源ID（资源服务中心传入进来的ID）</param>
        /// <param name="tenantID">资源所在租户（资源服务中心传入进来的ID） 传入“”会有提示 且使用此接口和资源工厂初始化时候传入的租户相关</param>
        /// <param name="strCoverage">资源所在租户的覆盖范围（资源服务中心传入进来的配置）传入“”会有提示 且使用此接口和资源工厂初始化时候传入的租户相关</param>
        /// <param name="finished">获取文件结束回调，由DownloadData 数据载体进行传递</param>
        /// <param name="progressAction">下载进度回调，由DownloadProgress 数据载体进行传递</param>
        /// <param name="isAlwaysDown">下载模式：（不管本地是否已经下载了该资源，选择（true）或者（false）强制重新下载）</param>
        /// <param name="category"></param>
        /// <returns></returns>
        public string GetAssetFileByContainer(string resourceId, string tenantID, string strCoverage, GetFileFinished finished = null, Action<DownloadProgress> progressAction = null, bool isAlwaysDown = false, string category = "")
        {
            string taskID = Guid.NewGuid().ToString();
            DownloadModel model = new DownloadModel(resourceId, LODValue.LOD0, ResStyle.NONE, category);
            // Tenant and coverage are attached to the model before queueing. Otherwise this is the
            // same path as GetAssetFile.
            model.SetQUANONEXInfo(tenantID, strCoverage);
            string id = Guid.NewGuid().ToString();
            model.Id = id;
            DownloadQueueMgr.Instance.AddDownLoadObject(taskID, id, ResType.FILE, model, progressAction, InterFaceType.SingleDownLoad);
            _fileMgr.GetAssetFilePrivate(taskID, model, new ResFileMgr.GetFileFinished(delegate (DownloadData finish)
            {
                if (finish != null)
                {
                    ProgressCheck.ProgressSingleGet(progressAction, finish.Error, taskID);
                    finished?.Invoke(finish);
                }
            }), isAlwaysDown, progressAction);
            return taskID;
        }

        /// <summary>
        /// 异步获取资源
        /// </summary>
        /// <param name="model"></param>
        /// <param name="finished"></param>
        /// <param name="progressAction">单文件进度条（若资源已下载完成，则返回 1）</param>
        /// <param name="isAlwaysDown">本地有资源  true:强制重新下载   false:不下载  （默认false）</param>
        public string GetAssetFile(DownloadModel model, GetFileFinished finished = null, Action<DownloadProgress> progressAction = null, bool isAlwaysDown = false)
        {
            // A null model gets finished(null) and a zero progress object, and an empty task ID is
            // returned.
            if (model == null)
            {
                MyDebug.Log("传入的DownLoad Model为空！！！", LogType.Warning);
                finished?.Invoke(null);
                if (progressAction != null)
                {
                    DownloadProgress progress = new DownloadProgress(() => 0d);
                    progressAction.Invoke(progress);
                }
                return "";
            }
            string taskID = Guid.NewGuid().ToString();
            string id = Guid.NewGuid().ToString();
            // The caller's model is changed: its Id is overwritten with a fresh GUID on every
            // call.
            model.Id = id;
            DownloadQueueMgr.Instance.AddDownLoadObject(taskID, id, ResType.FILE, model, progressAction, InterFaceType.SingleDownLoad);
            _fileMgr.GetAssetFilePrivate(taskID, model, new ResFileMgr.GetFileFinished(delegate (DownloadData finish)
            {
                if (finish != null)
                {
                    ProgressCheck.ProgressSingleGet(progressAction, finish.Error, taskID);
                    finished?.Invoke(finish);
                }
            }), isAlwaysDown, progressAction);
            return taskID;
        }
        /// <summary>
        ///  获取一组文件
        /// </summary>
        /// <param name="models">要获取的文件列表</param>
        /// <param name="finished">获取文件完成回调</param>
        /// <param name="isAlwaysDown">本地有文件  true:强制重新下载   false:不下载  （默认false）</param>
        /// <param name="progressAction">下载进度回调</param>
        public string GetAssetFiles(List<DownloadModel> models, GetFilesFinished finished,
                                    bool isAlwaysDown = false, Action<float> progressAction = null)
        {
            // Empty or null input gets finished(null), progress 0 and an empty task ID; nothing is
            // queued.
            if (models == null || models.Count == 0)
            {
                MyDebug.Log("传入List不能为空", LogType.Warning);
                if (finished != null)
                {
                    finished.Invoke(null);
                }
                if (progressAction != null)
                {
                    progressAction.Invoke(0);
                }
                return "";
            }
            string listTaskID = Guid.NewGuid().ToString();
            List<ResDownloadTask> downloadTasks = new List<ResDownloadTask>();
            for (int i = 0; i < models.Count; i++)
            {
                string id = Guid.NewGuid().ToString();
                // Each caller's model is changed in place: its Id becomes a fresh GUID that also
                // keys the matching ResDownloadTask.
                models[i].Id = id;
                ResDownloadTask task = new ResDownloadTask(id);
                task.ResParamenterGet.resType = ResType.FILE;
                task.ResParamenterGet.fileModel = models[i];
                downloadTasks.Add(task);
            }
            // Unlike the logo batch, progressAction is registered with the queue itself, which
            // drives batch progress.
            DownloadQueueMgr.Instance.AddBatchDownLoad(listTaskID, downloadTasks, progressAction, InterFaceType.BatchDownLoad);
            // The last flag is false here and true in the split overload below. The finished
            // callback is handed straight to the file manager.
            _fileMgr.GetAssetFiles(listTaskID, models, finished, isAlwaysDown, false, false);
            return listTaskID;
        }

        /// <summary>
        ///返回本地已有文件列表  和 需要自己下载文件列表
        /// </summary>
        /// <param name="models">要获取的文件列表</param>
        /// <param name="localExist">本地已存在的资源返回列表</param>
        /// <param name="needDownLoad">需要用户自己下载的列表</param>
        /// <param name="isAlwaysDown">本地有文件  true:强制重新下载   false:不下载  （默认false）</param>
        /// <param name="progressAction">下载进度回调</param>
        public string GetAssetFiles(List<DownloadModel> models, GetFilesFinished localExist, GetFilesFinished needDownLoad,
                                    bool isAlwaysDown = false, Action<float> progressAction = null)
        {
            // For empty input, needDownLoad is called before localExist, each with null, then
            // progress 0, and "" is returned.
            if (models == null || models.Count == 0)
            {
                MyDebug.Log("传入List不能为空", LogType.Error);
                if (needDownLoad != null)
                {
                    needDownLoad.Invoke(null);
                }
                if (localExist != null)
                {
                    localExist.Invoke(null);
                }
                if (progressAction != null)
                {
                    progressAction.Invoke(0);
                }
                return "";
            }
            string listTaskID = Guid.NewGuid().ToString();
            List<DownloadData> localDown = new List<DownloadData>();
            for (int i = 0; i < models.Count; i++)
            {
                FileCacheData cacheData = null;
                // Looks up the cache record and its path. Both are needed: the path must name a
                // file on disk, and the record supplies version, platform and category.
                string path = _fileMgr.JudgeDatasLocal(models[i], out cacheData);
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    string id = Guid.NewGuid().ToString();
                    // Local entries carry the cached version, platform and category and a true
                    // flag, where the logo version above passes false.
                    DownloadData downModel = new DownloadData(id, models[i].ResourceId, models[i].Lod, cacheData.Version, path, "", models[i].resStyle, true, cacheData.Platform, cacheData.Category);
                    downModel.TaskID = listTaskID;
                    localDown.Add(downModel);
                }
                // Fires on the last index only, so localExist gets one call with all locally
                // present models, even if that list is empty.
                if (models.Count - i == 1)
                {
                    if (localExist != null)
                    {
                        localExist.Invoke(localDown);
                    }
                }
            }
            List<ResDownloadTask> downloadTasks = new List<ResDownloadTask>();
            for (int i = 0; i < models.Count; i++)
            {
                string id = Guid.NewGuid().ToString();
                models[i].Id = id;
                ResDownloadTask task = new ResDownloadTask(id);
                task.ResParamenterGet.resType = ResType.FILE;
                task.ResParamenterGet.fileModel = models[i];
                downloadTasks.Add(task);
            }
            DownloadQueueMgr.Instance.AddBatchDownLoad(listTaskID, downloadTasks, progressAction, InterFaceType.BatchDownLoad);
            // The whole list is still queued, and needDownLoad is the file manager's callback for
            // what it fetches, with the last flag set to true.
            _fileMgr.GetAssetFiles(listTaskID, models, needDownLoad, isAlwaysDown, false, true);
            return listTaskID;
        }

        /// <summary>
        /// 从url获取文件
        /// </summary>
        /// <param name="url">从哪个URL下载文件</param>
        /// <param name="finished">下载完成回调</param>
        /// <param name="progressAction">下载进度回调</param>
        /// <param name="isAlwaysDown">本地有资源  true:强制重新下载   false:不下载  （默认false）</param>
        /// <returns></returns>
        public string GetFileByUrl(string url, GetFileFinished finished = null, Action<DownloadProgress> progressAction = null, bool isAlwaysDown = false)
        {
            // Created before validation so the error result can carry it, though the empty-URL
            // branch still returns "".
            string taskID = Guid.NewGuid().ToString();
            if (string.IsNullOrEmpty(url))
            {
                // Empty URL gives a ParameterError result through finished and a zero progress
                // object. Nothing is queued.
                DownloadData errData = new DownloadData("", "", LODValue.LOD0, "", "", "传入Url为空", ResStyle.NONE, false, "", "");
                errData.ErrorCode = ResFactoryErrorCode.ParameterError;
                errData.TaskID = taskID;
                if (finished != null)
                {
                    finished.Invoke(errData);
                }
                if (progressAction != null)
                {
                    DownloadProgress progress = new DownloadProgress(() => 0d);
                    progressAction.Invoke(progress);
                }
                return "";
            }
            string id = Guid.NewGuid().ToString();
            // In offline mode nothing is downloaded: the URL is looked up as a resource key in the
            // local cache.
            if (_initInfo.IsOffline)
            {
                // Offline, the URL is used as the resource ID with empty category, platform and
                // version. An empty result path yields a ResourceNotFound error.
                string localPath = GetFilePathByResourceId(url, "", "", "");
                DownloadData localData = new DownloadData(id, url, LODValue.LOD0, "", localPath, string.IsNullOrEmpty(localPath) ? "资源不存在" : "", ResStyle.NONE, false, "", "");
                localData.TaskID = taskID;
                if (!string.IsNullOrEmpty(localData.Error))
                {
                    localData.ErrorCode = ResFactoryErrorCode.ResourceNotFound;
                }
                if (finished != null)
                {
                    finished.Invoke(localData);
                }
                // The offline branch returns a task ID that was never registered with the queue
                // and never calls progressAction.
                return taskID;
            }
            // The raw URL string, not a model, is what the queue stores for a URL task.
            DownloadQueueMgr.Instance.AddDownLoadObject(taskID, id, ResType.URL, url, progressAction, InterFaceType.SingleDownLoad);
            _fileMgr.GetFileByUrl(taskID, id, url, new ResFileMgr.GetFileFinished(delegate (DownloadData data)
            {
                if (data != null)
                {
                    ProgressCheck.ProgressSingleGet(progressAction, data.Error, taskID);
                    finished?.Invoke(data);
                }
            }), isAlwaysDown, true, ResStyle.NONE, progressAction);
            return taskID;
        }

        /// <summary>
        /// 获取不同细节等级的资源
        /// </summary> 
        /// <param name="resourceId">ID</param>
        /// <param name="lodValue">细节</param>
        /// <param name="finished">下载完成进度</param>
        /// <param name="progressAction">下载进度</param>
        /// <param name="isAlwaysDown">本地有资源  true:强制重新下载   false:不下载  （默认false）</param>
        /// <returns></returns>
        public string GetAssetFileWithLod(string resourceId, LODValue lodValue, GetFileFinished finished = null, Action<DownloadProgress> progressAction = null,
                                          bool isAlwaysDown = false, string category = "", bool important = true)
        {
            string taskID = Guid.NewGuid().ToString();
            // Same flow as GetAssetFile except the LOD is chosen by the caller.
            DownloadModel model = new DownloadModel(resourceId, lodValue, ResStyle.NONE, category);
            string id = Guid.NewGuid().ToString();
            model.Id = id;
            DownloadQueueMgr.Instance.AddDownLoadObject(taskID, id, ResType.FILE, model, progressAction, InterFaceType.SingleDownLoad);
            _fileMgr.GetAssetFilePrivate(taskID, model, new ResFileMgr.GetFileFinished(delegate (DownloadData finish)
            {
                if (finish != null)
                {
                    ProgressCheck.ProgressSingleGet(progressAction, finish.Error, taskID);
                    finished?.Invoke(finish);
                }
            }), isAlwaysDown, progressAction);
            return taskID;
        }

        /// <summary>
        /// 预下载资源
        /// </summary>
        /// <param name="model">资源模型</param>
        /// <param name="finished">完成回调</param>
        /// <param name="progressAction">下载进度回调</param>
        /// <returns></returns>
        public string PreDownLoad(DownloadModel model, GetListFilesFinished finished, Action<float> progressAction = null)
        {
            string taskID = Guid.NewGuid().ToString();
            string id = Guid.NewGuid().ToString();
            // The model is changed in place with a fresh Id before the pre-download starts.
            model.Id = id;
            // Returns whatever the file manager returns, not the taskID created above.
            string result = _fileMgr.PreDownLoad(taskID, model, new GetListFilesFinished((bool infos) =>
            {
                // The cached network info for the resource is dropped first, so the next query for
                // it goes to the server again.
                NetResInfoMgr.Instance.DeleteNetInfo(model.ResourceId);
                if (infos)
                {
                    // The queue task is set to success or failure from the boolean before the
                    // caller hears the result.
                    DownloadQueueMgr.Instance.ChangeTaskState(taskID, ResDownloadStatus.Success, true, null);
                }
                else
                {
                    DownloadQueueMgr.Instance.ChangeTaskState(taskID, ResDownloadStatus.Failded, false, null);
                }
                finished?.Invoke(infos);
            }), new Action<ProgressData>((ProgressData progressData) =>
            {
                // The file manager reports ProgressData; only its progress value is passed on,
                // cast to float.
                progressAction?.Invoke((float)progressData.progress);
            }));
            return result;
        }

        /// <summary>
        /// 预下载资源
        /// </summary>
        /// <param name="model">资源模型</param>
        /// <param name="finished">完成回调</param>
        /// <param name="progressAction">下载进度回调</param>
        /// <returns></returns>
        public string PreDownload(DownloadModel model, GetListFilesFinished finished, Action<ProgressData> progressAction)
        {
            // Same as PreDownLoad, but the caller receives ProgressData unchanged.
            string taskID = Guid.NewGuid().ToString();
            string id = Guid.NewGuid().ToString();
            model.Id = id;
            string result = _fileMgr.PreDownLoad(taskID, model, new GetListFilesFinished((bool infos) =>
            {
                NetResInfoMgr.Instance.DeleteNetInfo(model.ResourceId);
                if (infos)
                {
                    DownloadQueueMgr.Instance.ChangeTaskState(taskID, ResDownloadStatus.Success, true, null);
                }
                else
                {
                    DownloadQueueMgr.Instance.ChangeTaskState(taskID, ResDownloadStatus.Failded, false, null);
                }
                finished?.Invoke(infos);
            }), progressAction);
            return result;
        }

        //资源工厂对外接口 停止下载任务
        /// <summary>
        /// ResFactory 中带 DownloadTask 的相关接口目前没有完善，待后期开发。
        /// </summary>
        /// <param name="taskID">传入的任务id</param>
        /// <param name="stopSuccessAction">停止成功回调成功为true ，失败为fale</param>
        public void DownloadTaskStop(string taskID, Action<bool> stopSuccessAction)
        {
            // An empty ID is answered with false before anything else, then logged.
            if (string.IsNullOrEmpty(taskID))
            {
                stopSuccessAction?.Invoke(false);
                MyDebug.Log("传入ID不能为空", LogType.Warning);
                return;
            }
            DownloadQueueMgr.Instance.DownloadTaskStop(taskID, stopSuccessAction);
        }

        //资源工厂对外接口  暂停下载任务
        /// <summary>
         /// ResFactory 中带 DownloadTask 的相关接口目前没有完善，待后期开发。
         /// </summary>
         /// <param name="taskID">传入的任务id</param>
         /// <param name="pauseSuccessAction">t暂停成功回调成功为true ，失败为fale</param>
        public void DownloadTaskPause(string taskID, Action<bool> pauseSuccessAction)
        {
            // An empty ID is logged and answered with false; otherwise the queue decides and
            // replies.
            if (string.IsNullOrEmpty(taskID))
            {
                MyDebug.Log("传入ID不能为空", LogType.Warning);
                pauseSuccessAction?.Invoke(false);
                return;
            }
            DownloadQueueMgr.Instance.DownLoadTaskPause(taskID, pauseSuccessAction);
        }

        //资源工厂对外接口、看当前任务队列中是否有此任务，如果有，则重新开始下载。  
        /// <summary>
        /// ResFactory 中带 DownloadTask 的相关接口目前没有完善，待后期开发。
        /// </summary>
        /// <param name="taskID">传入的任务id</param>
        /// <param name="finished">暂停成功回调，流程、结束下载类型都以DownloadData传出</param>
        /// <param name="callbask">传出当前下载进度</param>
        public void DownloadTaskContinue(string taskID, GetDataFinished finished, Action<ProgressData> callbask)
        {
            // An empty ID gets an empty ProgressData and a ContinueDatas that carries only an
            // error message.
            if (string.IsNullOrEmpty(taskID))
            {
                MyDebug.Log("传入ID不能为空", LogType.Warning);
                ProgressData tmp = new ProgressData();
                callbask?.Invoke(tmp);
                ContinueDatas dataTmp = new ContinueDatas();
                dataTmp.Error = "传入的任务ID不能为空";
                finished?.Invoke(dataTmp);
                return;
            }
            string error = "";
            ProgressData tmpPro = new ProgressData();
            // The queue either returns the stored task, or null along with the reason and the last
            // known progress, which are both passed on.
            TaskItem info = DownloadQueueMgr.Instance.DownLoadTaskContinue(taskID, out error, out tmpPro);
            if (info == null)
            {
                callbask?.Invoke(tmpPro);
                ContinueDatas data = new ContinueDatas();
                data.Error = error;
                finished?.Invoke(data);
                return;
            }
            // Only a task the queue could resume reaches the file manager, with the caller's
            // callbacks unchanged.
            _fileMgr.TaskDownLoadContinue(info, finished, callbask);
        }

        /// <summary>
        /// ResFactory 中带 DownloadTask 的相关接口目前没有完善，待后期开发。
        /// </summary>
        /// <param name="taskID">传入的任务ID</param>
        /// <returns>返回任务相关的信息（如果返回的是Null表示任务相关已完成（成功or失败））</returns>
        public TaskResult GetTaskInfo(string taskID)
        {
            return DownloadQueueMgr.Instance.GetTaskInfo(taskID);
        }
        /// <summary>
        /// 监听某个任务执行过程中的状态变更 
        /// </summary>
        /// <param name="taskID">任务ID</param>
        /// <param name="callbask">资源状态改变会进行回掉</param>
         /// <returns>添加过程是否成功</returns>
        public bool AddProgressListener(string taskID, Action<ProgressData> callbask)
        {
            // This and the listener methods below forward to DownloadQueueMgr keyed by a task ID
            // from the download calls; the boolean is the queue's own answer.
            return DownloadQueueMgr.Instance.AddProgressListener(taskID, callbask);
        }
        /// <summary>
        /// 移除进度监听
        /// </summary>
        /// <param name="taskID">任务ID</param>
        /// <returns>移除过程是否成功</returns>
        public bool RemoveProgressListener(string taskID)
        {
            return DownloadQueueMgr.Instance.RemoveProgressListener(taskID);
        }

        /// <summary>
        /// 监听某个任务执行过程中的状态变更 
        /// </summary>
        /// <param name="taskID">任务ID</param>
        /// <param name="callbask">资源状态改变会进行回掉</param>
         /// <returns>添加过程是否成功</returns>
        public bool AddTaskStatusUpdateListener(string taskID, Action<ResDownloadStatus> callbask)
        {
            return DownloadQueueMgr.Instance.AddTaskStatusUpdateListener(taskID, callbask);
        }
        /// <summary>
        /// 移除状态监听
        /// </summary>
        /// <param name="taskID">任务ID</param>
        /// <returns>移除过程是否成功</returns>
        public bool RemoveTaskStatusUpdateListener(string taskID)
        {
            return DownloadQueueMgr.Instance.RemoveTaskStatusUpdateListener(taskID);
        }

        /// <summary>
        /// 对应任务的实时网速，（后执行，若执行过程中任务完成，则返回 0 ）
        /// </summary>
        /// <param name="taskID">任务ID</param>
        /// <param name="callBack">B/s 的网速回调(eg:返回2000B/s) </param>
        public bool AddTaskNetSpeedListener(string taskID, Action<double> callBack)
        {
            // Speeds are reported through the callback in bytes per second.
            return DownloadQueueMgr.Instance.AddNetSpeedUpdateListener(taskID, callBack);
         }

        /// <summary>
        /// 移除网速监听
        /// </summary>
        /// <param name="taskID">任务ID</param>
        /// <returns>移除过程是否成功</returns>
        public bool RemoveTaskNetSpeedListener(string taskID)
        {
            return DownloadQueueMgr.Instance.RemoveNetSpeedListener(taskID);
        }

        /// <summary>
        /// 获取当前下载的总速度（后执行，若执行过程中任务完成，则返回0）
        /// </summary>
        /// <param name="netSpeedAction">B/s 的网速回调(eg:返回2000B/s) </param>
        public void GetDownloadNetSpeed(Action<Int64> netSpeedAction)
        {
            // A null callback skips the call entirely, so no speed is measured.
            if (netSpeedAction != null)
            {
                NetSpeedCalculate.Instance.GetAllDownLoadByteSize(netSpeedAction);
            }
        }

        /// <summary>
        /// 获取一组文件的总大小（目前是并发处理的）
        /// </summary>
        /// <param name="listModels"></param>
        /// <param name="callBack"></param>
        public void GetFilesSize(List<DownloadModel> listModels, GetFileBytesFinished callBack)
        {

            // Empty input answers with a total of 0, the message and an empty per-model list; the
            // size request is never made.
            if (listModels == null || listModels.Count == 0)
            {
                string errInfo = "传入的参数不能为空";
                MyDebug.Log(errInfo, LogType.Warning);
                List<SingleModelSize> listNewModels = new List<SingleModelSize>();
                FilesByteSize info = new FilesByteSize(0, errInfo, listNewModels);
                callBack?.Invoke(info);
                return;
            }
            _fileMgr.GetFilesTotalSize(listModels, callBack);
        }

        /// <summary>
        ///将对应路径的文件加载进来 
        /// </summary>
        /// <param name="type">对应需要加载的Type</param>
        /// <param name="resourceId">资源ID</param>
        /// <param name="dgLoadFinished">加载完成回调</param>
        /// <param name="progressAction">进度回调 -- 原定 参数（Int64 nCurrent,Int64 nTotal）</param>
        public void LoadResWithLod(LoaderResType type, string resourceId, LODValue lod, DelegateLoadFinished dgLoadFinished,
                                   Action<LoadProgress> progressAction = null, bool isAlwaysNew = false, string category = "", bool important = true)
        {
            // Built with the caller's LOD and important flag, then resolved to a local file.
            // Nothing is downloaded here.
            LoadData info = new LoadData(type, resourceId, lod, ResStyle.NONE, important, category, isAlwaysNew, dgLoadFinished, progressAction, false);
            LoadResPrivate(info);
        }

        /// <summary>
        /// 加载资源
        /// </summary>
        /// <param name="type">资源类型</param>
        /// <param name="resourceId"></param>
        /// <param name="dgLoadFinished"></param>
        /// <param name="progressAction"></param>
        /// <param name="isAlwaysNew"></param>
        /// <param name="category"></param>
        public void LoadRes(LoaderResType type, string resourceId, DelegateLoadFinished dgLoadFinished, Action<LoadProgress> progressAction = null, bool isAlwaysNew = false, string category = "")
        {
            // Same as LoadResWithLod with LOD0, no style and important set to false.
            LoadData info = new LoadData(type, resourceId, LODValue.LOD0, ResStyle.NONE, false, category, isAlwaysNew, dgLoadFinished, progressAction, false);
            LoadResPrivate(info);
        }

        /// <summary>
        /// 加载资源
        /// </summary>
        /// <param name="loadData"></param>
        /// <param name="dgLoadFinished"></param>
        /// <param name="progressAction"></param>
        public void LoadRes(LoadData loadData, DelegateLoadFinished dgLoadFinished, Action<LoadProgress> progressAction = null)
        {
            // A null LoadData gets an error result and a zero progress object; nothing is loaded.
            if (loadData == null)
            {
                ResLoaderData loaderDataOne = new ResLoaderData();
                loaderDataOne.errorMsg = "传入的LoadData为空";
                dgLoadFinished?.Invoke(loaderDataOne);
                progressAction?.Invoke(new LoadProgress(() => 0f));
            }
            else
            {
                if (loadData != null)
                {
                    // Only non-null callbacks replace those already stored on loadData, so a
                    // caller can preset them on the object.
                    if (dgLoadFinished != null)
                    {
                        loadData.DgLoadFinished = dgLoadFinished;
                    }
                    if (progressAction != null)
                    {
                        loadData.ProgressAction = progressAction;
                    }
                }
                LoadResPrivate(loadData);
            }
        }

        void LoadResPrivate(LoadData loadData)
        {
            // A null LoadData returns without calling anything.
            if (loadData == null)
            {
                return;
            }
            // Resolved from the cache only, by ID, category, LOD, style and the exact-match flag,
            // with empty platform and version.
            string localPath = _fileMgr.GetFilePathByResourceId(loadData.ResourceId, loadData.Category, "", "", loadData.Lod, loadData.resStyle, loadData.ExactMatch);
            // A resource not yet downloaded ends here with an error result and zero progress. Load
            // methods never start a download.
            if (string.IsNullOrEmpty(localPath))
            {
                ResLoaderData loaderData = new ResLoaderData();
                string descript = string.Format("（加载资源)资源工厂本地找不到指定的资源文件 ID[{0}] Lod[{1}] Style[{2}]（可能原因：还没下载此资源）", loadData.ResourceId, loadData.Lod, loadData.resStyle);
                MyDebug.Log(descript, LogType.Error);
                loaderData.errorMsg = descript;
                loadData?.DgLoadFinished?.Invoke(loaderData);
                if (loadData.ProgressAction != null)
                {
                    loadData.ProgressAction.Invoke(new LoadProgress(() => 0f));
                }
                return;
            }
            // The resolved path is stored on the LoadData itself before it goes to ResloaderMgr.
            loadData.Path = localPath;
            ResloaderMgr.Instance.LoadResource(loadData);

        }

        /// <summary>
        /// 加载小图
        /// </summary>
        /// <param name="model"></param>
        /// <param name="dgLoadFinished">完成回调</param>
        /// <param name="progressAction">进度回调</param>
        public void LoadLogo(LogoModel model, DelegateLoadFinished dgLoadFinished, Action<LoadProgress> progressAction = null)
        {
            // A missing model or an ID that fails the GUID check gets finished(null), not an error
            // object, followed by zero progress.
            if (model == null || !_fileMgr.IsGuid(model.ResourceID))
            {
                MyDebug.Log("传入参数不正确(GUID 不符合规范)", LogType.Warning);
                if (dgLoadFinished == null)
                {
                }
                else
                    dgLoadFinished(null);
                if (progressAction != null)
                {
                    progressAction(new LoadProgress(() => 0.0f));
                }
                return;
            }
            // The logo file path is derived from the model's size, type and camera position.
            string localPath = _fileMgr.GetLogoPathByModel(model);
            if (string.IsNullOrEmpty(localPath))
            {
                ResLoaderData loaderData = new ResLoaderData();
                string descript = string.Format("(加载缩略)找不到指定的资源文件 ID[{0}] Lod[{1}] Type[{2}] Camera[{3}](可能原因：还没下载)", model.ResourceID, model.SizeValue.ToString(), model.MultiLogoType.ToString(), model.CameraPosition.ToString());
                MyDebug.Log(descript, LogType.Error);
                loaderData.errorMsg = descript;
                if (dgLoadFinished == null)
                {
                }
                else
                    dgLoadFinished(loaderData);
                if (progressAction != null)
                {
                    progressAction(new LoadProgress(() => 0.0f));
                }
                return;
            }
            // Logos always load as Texture2D at LOD0, with the model's isAlwaysNew carried over.
            LoadData info = new LoadData(LoaderResType.Texture2D, model.ResourceID, LODValue.LOD0, ResStyle.NONE, false, "", model.isAlwaysNew, dgLoadFinished, progressAction, false);
            info.Path = localPath;
            ResloaderMgr.Instance.LoadResource(info);
        }
        #region AssetCache 加载资源(通过本地资源路径加载)
        /// <summary>
        /// 加载资源  通过本地路径（包括AB包）
        /// </summary>
        /// <param name="type">加载类型</param>
        /// <param name="localPath"></param>
        /// <param name="dgLoadFinished">加载完成回调</param>
        /// <param name="progressAction">进度回调</param>
        /// <param name="isAlwaysNew">是否一直加载</param>
        public void LoadResByPath(LoaderResType type, string localPath, DelegateLoadFinished dgLoadFinished, Action<LoadProgress> progressAction = null, bool isAlwaysNew = false)
        {
            if (string.IsNullOrEmpty(localPath))
            {
                ResLoaderData loaderData = new ResLoaderData();
                string descript = "传入的资源文件路径不能为空";
                MyDebug.Log(descript, LogType.Warning);
                loaderData.errorMsg = descript;
                if (dgLoadFinished == null)
                {
                }
                else
                    dgLoadFinished(loaderData);
                if (progressAction != null)
                {
                    progressAction(new LoadProgress(() => 0.0f));
                }
                return;
            }
            // This constructor takes the path directly, so no cache lookup or ID check happens.
            LoadData info = new LoadData(type, localPath, false, dgLoadFinished, progressAction, isAlwaysNew, false);
            ResloaderMgr.Instance.LoadResource(info);
        }

        #endregion
        //-----------------------------loadList(多个加载接口/AssetCache )
        /// <summary>
        /// 加载资源组
        /// </summary>
        /// <param name="loadDatas"></param>
        /// <param name="dgLoadFinished">传出完成</param>
        /// <param name="progressAction">进度回调</param>
        /// <returns></returns>
        public void LoadResList(List<LoadData> loadDatas, LoadAssetsFinish dgLoadFinished, Action<LoadProgress> progressAction = null)
        {
            // A null list gets finished(null) and zero progress. An empty list starts nothing, so
            // finished is never called.
            if (loadDatas == null)
            {
                dgLoadFinished?.Invoke(null);
                if (progressAction != null)
                {
                    progressAction(new LoadProgress(() => 0f));
                }
                return;
            }
            // index and loaderListData are shared by every per-item callback. Results arrive in
            // completion order, and finished fires once the count reaches loadDatas.Count.
            int index = 0;
            List<ResLoaderData> loaderListData = new List<ResLoaderData>();
            foreach (var tmp in loadDatas)
            {
                // Each item's own callback is replaced. Items with no local file complete at once
                // through the error path and still count toward the total.
                tmp.DgLoadFinished = new DelegateLoadFinished((ResLoaderData ob) =>
                {
                    index++;
                    loaderListData.Add(ob);
                    if (index >= (loadDatas.Count))
                    {
                        dgLoadFinished?.Invoke(loaderListData);
                    }
                });
                LoadResPrivate(tmp);
            }
        }

        /// <summary>
        /// 加载场景
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="dgLoadFinished"></param>
        /// <returns></returns>
        public void LoadScene(string resourceId, DelegateLoadFinished dgLoadFinished, Action<LoadProgress> progressAction = null)
        {
            // The LoadData holds no callbacks; they are passed to LoadScenePrivate separately.
            LoadData info = new LoadData(LoaderResType.UnityScene, resourceId, LODValue.LOD0, ResStyle.NONE, true, "", false, null, null, false);
            LoadScenePrivate(info, dgLoadFinished, progressAction);
        }

        /// <summary>
        ///加载场景 同时获得回调
        /// </summary>
        /// <param name="model">需要加载的路径，以及补充资源路径的参数（model）</param>
        /// <param name="dgLoadFinished">加载完成回调</param>
        /// <param name="progressAction">进度回调（暂无数据，默认传（）=>{ return 0; }）</param>
        public void LoadScene(LoadData model, DelegateLoadFinished dgLoadFinished, Action<LoadProgress> progressAction = null)
        {
            // The callbacks are also stored on the model, replacing any it held, even when they
            // are null.
            model.DgLoadFinished = dgLoadFinished;
            model.ProgressAction = progressAction;
            LoadScenePrivate(model, dgLoadFinished, progressAction);
        }

        /// <summary>
        /// 加载场景
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="lod"></param>
        /// <param name="dgLoadFinished"></param>
        public void LoadSceneWithLod(string resourceId, LODValue lod, DelegateLoadFinished dgLoadFinished, Action<LoadProgress> progressAction = null)
        {
            LoadData info = new LoadData(LoaderResType.UnityScene, resourceId, lod, ResStyle.NONE, true, "", false, null, null, false);
            LoadScenePrivate(info, dgLoadFinished, progressAction);
        }

        void LoadScenePrivate(LoadData model, DelegateLoadFinished dgLoadFinished, Action<LoadProgress> progressAction)
        {
            // The path is resolved exactly as for other resources. A scene not in the cache ends
            // with an error result and zero progress.
            string localPath = _fileMgr.GetFilePathByResourceId(model.ResourceId, model.Category, "", "", model.Lod, model.resStyle, model.ExactMatch);
            if (string.IsNullOrEmpty(localPath))
            {
                ResLoaderData loaderData = new ResLoaderData();
                loaderData.errorMsg = "localPath is null";
                if (dgLoadFinished == null)
                {
                }
                else
                    dgLoadFinished(loaderData);
                if (progressAction != null)
                {
                    progressAction(new LoadProgress(() => 0.0f));
                }
                return;
            }
            // ResloaderMgr receives the path and callbacks, not the LoadData.
            ResloaderMgr.Instance.LoadScene(localPath, dgLoadFinished, progressAction);
        }
        /// <summary>
        ///  外部使用方 调用此接口来设置那个场景处于被激活状态 添加，切换场景的时候会使用里面，场景中的相机，环境光，灯光，天空盒子 之前的那个场景将自动 设置不激活
        /// </summary>
        /// <param name="scene"> Scene 用外部传入的一个 Scene 对象 就行  额 能用者就行</param>
        /// <returns></returns>
        public bool SetSceneActive(Scene scene)
        {
            // Forwards to SceneMgr, which reports whether the scene could be made active.
            return SceneMgr.SetSceneActive(scene);
        }
        /// <summary>
        /// 获取场景根节点
        /// </summary>
        /// <param name="scene"></param>
        /// <returns></returns>
        [Obsolete("该接口已弃用")]
        public GameObject GetSceneRootObj(Scene scene)
        {
            return SceneMgr.GetSceneRootObj(scene);
        }
        /// <summary>
        /// 刷新缓存：
        /// </summary>
        public void RefreshCache()
        {
            _fileMgr.RefreshCache();
        }

        /// <summary>
        /// 重新设置缓存路径
        /// </summary>
        /// <returns></returns>
        public bool ResetCachePath(string strCachePath)
        {
            // Also fails when no cache path is set yet, so it cannot be used before a successful
            // Init.
            if (string.IsNullOrEmpty(strCachePath) || string.IsNullOrEmpty(_initInfo.CachePath))
            {
                MyDebug.Log("传入参数不能为空，使用原来的缓存路径", LogType.None);
                return false;
            }
            // Normalised before the comparison, so "D:\A" and "D:/A/" count as the same folder.
            strCachePath = CheckCachePath(strCachePath);
            if (string.IsNullOrEmpty(strCachePath))
            {
                MyDebug.Log("传入路径有问题，使用原来的缓存路径", LogType.None);
                return false;
            }
            if (_initInfo.CachePath.CompareTo(strCachePath) == 0)
            {
                MyDebug.Log("传入路径和之前的一样，不再重设缓存路径，使用原来的缓存路径", LogType.None);
                return false;
            }
            if (_fileMgr != null)
            {
                // Uses the database name from Init, so the new folder gets the same database file
                // name.
                bool setResult = _fileMgr.ChangeCachePath(strCachePath, _initInfo.DbName);
                // The path change replaces the cache manager, so the local-file cache manager is
                // re-bound after it, to the one now in use.
                _localFileCacheMgr.SetFileCacheMgr(_fileMgr._cacheMgr);
                // On failure the file manager is pointed back at the old folder and both managers
                // are bound again before false is returned.
                if (!setResult)
                {
                    MyDebug.Log("PC 上路径太长会失败，移动端有时候手机目录无权限，重设目录会失败", LogType.Error);
                    MyDebug.Log("使用原来的缓存路径", LogType.None);
                    _fileMgr.ChangeCachePath(_initInfo.CachePath, _initInfo.DbName);
                    _localFileCacheMgr.SetFileCacheMgr(_fileMgr._cacheMgr);
                    return false;
                }
                // Only after a successful switch is the new folder recorded, so GetCachePath
                // always reports the folder in use.
                _initInfo.CachePath = strCachePath;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删除缓存文件
        /// </summary>
        /// <param name="modelInfo"></param>
        /// <returns></returns>
        public bool DelFileCacheWithInfo(BasicModel modelInfo)
        {
            // Result comes straight from the file manager: true if the entry was deleted.
            return _fileMgr.DelFileCachePrivate(modelInfo);
        }

        /// <summary>
        /// 删除缓存文件
        /// </summary>
        /// <param name="modelInfo"></param>
        /// <returns></returns>
        public Dictionary<BasicModel, bool> DelFileCacheWithInfo(List<BasicModel> modelInfo)
        {
            Dictionary<BasicModel, bool> dicResult = new Dictionary<BasicModel, bool>();
            if (modelInfo == null || modelInfo.Count == 0)
            {
                MyDebug.Log("You Input is null", LogType.Warning);
                return dicResult;
            }
            for (int i = 0; i < modelInfo.Count; i++)
            {
                // Deduplicates in place with Equals, changing the caller's list. The inner loop
                // runs backwards so RemoveAt does not shift unchecked indices: [A, B, A] becomes
                // [A, B].
                for (int j = modelInfo.Count - 1; j > i; j--)
                {
                    if (modelInfo[i].Equals(modelInfo[j]))
                    {
                        modelInfo.RemoveAt(j);
                    }
                }
            }//去重

            for (int i = 0; i < modelInfo.Count; i++)
            {
                bool result = _fileMgr.DelFileCachePrivate(modelInfo[i]);
                // Skips models already present as keys, so Add cannot throw on a duplicate key.
                if (!dicResult.ContainsKey(modelInfo[i]))
                {
                    dicResult.Add(modelInfo[i], result);
                }
            }
            return dicResult;
        }
        /// <summary>
        /// 删除小图数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool DelLogoRes(LogoModel model)
        {
            // Requires a non-empty ID that passes the GUID check before anything is deleted.
            if (model == null || string.IsNullOrEmpty(model.ResourceID))
            {
                MyDebug.Log("传入的参数（GUID）不能为空", LogType.None);
                return false;
            }
            if (!_fileMgr.IsGuid(model.ResourceID))
            {
                MyDebug.Log("资源ID格式不规范", LogType.Error);
                return false;
            }
            return _fileMgr.DelLogoRes(model);
        }

        /// <summary>
        /// 获取缓存根目录
        /// </summary>

        public string GetCachePath(CachePath CacheType = CachePath.NONE)
        {
            string result = "";
            if (!string.IsNullOrEmpty(_initInfo.CachePath))
            {
                // NONE returns the root folder; any other type asks the file manager for that
                // folder. An unset root returns "" with a warning.
                if (CacheType == CachePath.NONE)
                {
                    result = _initInfo.CachePath;
                }
                else
                {
                    result = _fileMgr.GetCachePath(CacheType);
                }
            }
            else
            {
                MyDebug.Log("缓存根目录不能为空", LogType.Warning);
            }
            return result;
        }

        /// <summary>
        /// 返回资源所在的路径     返回空为不存在
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public string GetFilePathByResourceId(string resourceId, string category = "", string platform = "", string version = "")
        {
            // Looks up LOD0 with no style and without exact matching. "" means the file is not
            // cached.
            return _fileMgr.GetFilePathByResourceId(resourceId, category, platform, version, LODValue.LOD0, ResStyle.NONE, false);
        }

        /// <summary>
        /// 通过传入model返回小图所在的路径     返回空为不存在
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string GetLogoPathByModel(LogoModel model)
        {
            // Invalid input returns "" rather than null, the same value as not found.
            if (model == null || string.IsNullOrEmpty(model.ResourceID))
            {
                MyDebug.Log("传入的参数（GUID）不能为空", LogType.Warning);
                return "";
            }
            if (!_fileMgr.IsGuid(model.ResourceID))
            {
                MyDebug.Log("资源ID格式不规范", LogType.Warning);
                return "";
            }
            return _fileMgr.GetLogoPathByModel(model);
        }

        /// <summary>
        /// 通过传入model返回小图所在的路径列表     返回空路径。
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public List<string> GetLogoPathByModel(List<LogoModel> models)
        {
            List<string> resultList = new List<string>();
            if (models == null || models.Count == 0)
            {
                MyDebug.Log("传入的参数（GUID）不能为空", LogType.Warning);
                return resultList;
            }
            // One entry per input, with "" for invalid models, so result indexes match input
            // indexes.
            for (int i = 0; i < models.Count; i++)
            {
                resultList.Add(GetLogoPathByModel(models[i]));
            }
            return resultList;
        }

        /// <summary>
        /// 通过多个信息 获取本地的地址
        /// </summary> 
        /// <param name="modelInfo"></param>
        /// <returns></returns>
        public string GetFilePathWithInfo(BasicModel modelInfo)
        {

            // Unlike the plain ID lookup, this checks the GUID and uses every field of the model.
            if (modelInfo == null)
            {
                MyDebug.Log("传入参数为空", LogType.Warning);
                return "";
            }
            if (!_fileMgr.IsGuid(modelInfo.ResourceId))
            {
                MyDebug.Log("传入GUID不合法", LogType.Warning);
                return "";
            }
            return _fileMgr.GetFilePathByResourceId(modelInfo.ResourceId, modelInfo.Category, modelInfo.Platform, modelInfo.Version, modelInfo.Lod, modelInfo.resStyle, modelInfo.ExactMatch);
        }

        /// <summary>
        /// 列表  获取模型地址
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public List<string> GetFilePathWithListInfo(List<BasicModel> models)
        {

            List<string> listLocalPaths = new List<string>();
            // Empty input returns null rather than an empty list, and items here get no GUID
            // check.
            if (models == null || models.Count == 0)
            {
                MyDebug.Log("You Input is null", LogType.Warning);
                return null;
            }

            for (int i = 0; i < models.Count; i++)
            {
                string localPath = _fileMgr.GetFilePathByResourceId(models[i].ResourceId, models[i].Category, models[i].Platform, models[i].Version, models[i].Lod, models[i].resStyle, models[i].ExactMatch);
                listLocalPaths.Add(localPath);
            }
            return listLocalPaths;
        }

        /// <summary>
        /// 立即清除缓存
        /// </summary>
        public void ClearCaches()
        {
            // Runs CleanCacheDate, then CleanCacheFiles with NONE, which clears the data once more
            // after deleting files.
            CleanCacheDate(CachePath.NONE);
            CleanCacheFiles(CachePath.NONE);
        }
        /// <summary>
        /// 回收缓存 释放缓存数据 关闭缓存db 
        /// </summary>
        public void CloseCache()
        {
            // Closes the cache database through the file manager. OnDestroy calls this too.
            _fileMgr.CloseCache();
        }

        /// <summary>
        /// 获取本地资源文件的MD5
        /// </summary>
        /// <param name="resID"></param>
        /// <returns></returns>
        public string GetLocalResFileMd5(string resID)
        {
            return _localFileCacheMgr.GetResMD5(resID);
        }

        /// <summary>
        /// 清除缓存数据库
        /// </summary>
        public void CleanCacheDate(CachePath type = CachePath.NONE)
        {
            // Only LocalFile goes to the local file database; NONE and every other type go to the
            // file manager.
            if (type == CachePath.LocalFile)
            {
                _localFileCacheMgr.CleanLocalFileDB();
            }
            else
            {
                _fileMgr.CleanCacheDate(type);
            }
        }

        /// <summary>
        /// 清除缓存文件 慎用
        /// </summary>
        public void CleanCacheFiles(CachePath type = CachePath.NONE)
        {
            // For LocalFile, running copy tasks are stopped first so files are not deleted while
            // being copied; then files are removed and the data cleared.
            if (type == CachePath.LocalFile)
            {
                _localFileCacheMgr.StopLocalFileCacheTask();
            }
            _fileMgr.CleanCacheFiles(type);
            CleanCacheDate(type);
        }

        /// <summary>
        /// 清除所有加载资源（清除AB资源路径和资源本身  不会删除使用中资源，因为它会自动加载）
        /// </summary>
        public void ClearAllLoadCache()
        {
            // Clears the whole loaded-asset cache.
            AssetsCacheMgr.Instance.RemoveAllCache();
        }
        /// <summary>
        /// 清除模型信息后  会去删除AsserCache 中相关数据，
        /// 根据模型，删除AssetCache中与之一样的资源，
        /// 删除也会根据AssetBundle引用计数来管理，当资源无引用时，会释放
        /// </summary>
        /// <param name="modelInfo"></param>
        public void ClearLoadCacheByMode(BasicModel modelInfo)
        {
            if (modelInfo == null)
            {
                MyDebug.Log("传入参数为空", LogType.Warning);
                return;
            }
            if (!_fileMgr.IsGuid(modelInfo.ResourceId))
            {
                MyDebug.Log("传入GUID不合法", LogType.Warning);
                return;
            }
            // Resolved with every field of the model; the resulting path is the key the asset
            // cache removes.
            var newPath = _fileMgr.GetFilePathByResourceId(modelInfo.ResourceId, modelInfo.Category, modelInfo.Platform, modelInfo.Version, modelInfo.Lod, modelInfo.resStyle, modelInfo.ExactMatch);
            AssetsCacheMgr.Instance.RemoveAssetCache(newPath);
        }
        /// <summary>
        /// 设置下载并发个数（在初始化时已设置 也可调用此接口设置）
        /// </summary>
        /// <param name="maxNum">对应并发下的最大个数</param>
        public void SetMaxDownloadThread(int maxNum)
        {
            // Zero or negative values are ignored. Values of 50 or more are logged and capped: 80
            // becomes 50.
            if (maxNum <= 0)
                return;
            if (maxNum >= 50)
            {
                MyDebug.Log("目前HTTPClient最大线程数为50", LogType.None);
                maxNum = 50;
            }
            CSService.Instance.SetDownloadThreadMax(maxNum);
        }

        /// <summary>
        /// 单个资源源文件预下载 删除 
        /// </summary>
        /// <param name="modelInfo"></param>
        /// <param name="callBack"></param>
        public void DelPreDownloadCache(BasicModel modelInfo, Action<bool> callBack)
        {
            // Coverage comes from the model. The cached network info is dropped before the caller
            // hears the result.
            _fileMgr.DelPreDownloadCache(modelInfo, (bool finished) =>
             {
                 NetResInfoMgr.Instance.DeleteNetInfo(modelInfo.ResourceId);
                 callBack?.Invoke(finished);
             }, modelInfo.StrCoverage);
        }

        /// <summary>
        /// 删除对应URL资源
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public bool DelUrlCache(string url)
        {
            // Returns false when the file manager has no cache manager; otherwise the deletion
            // result.
            if (_fileMgr._cacheMgr != null)
            {
                return _fileMgr._cacheMgr.DelFileByUrl(url);
            }
            return false;
        }

        /// <summary>
        /// 获取所有URL资源信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetAllUrlFileInfo()
        {
            return _fileMgr.GetAllUrlFileInfo();
        }

        /// <summary>
        /// 加载单个本地资源到缓存数据库 --- 不加载AB资源，只加载物模 
        /// </summary>
        /// <param name="resPath">资源路径</param>
        public void SaveLocalResourceToCache(string resPath, AddLocalResourcesFinish finish, Action<float> progressAction)
        {
            // Empty input answers with an empty dictionary and message, and progress 0.
            if (string.IsNullOrEmpty(resPath))
            {
                Dictionary<string, string> emptyInfo = new Dictionary<string, string>();
                finish?.Invoke(emptyInfo, "路径为空");
                progressAction?.Invoke(0);
                return;
            }
            List<BasicModel> listRes = new List<BasicModel>();
            // CheckResPath returns an empty string when the path is acceptable; any returned text
            // means rejection.
            string checkPath = _localFileCacheMgr.CheckResPath(resPath);
            if (String.IsNullOrEmpty(checkPath))
            {
                // The path is the first argument of BasicModel, at LOD0 with no style and no
                // category.
                listRes.Add(new BasicModel(resPath, LODValue.LOD0, ResStyle.NONE, ""));
            }
            else
            {
                Dictionary<string, string> errInfo = new Dictionary<string, string>();
                finish?.Invoke(errInfo, "资源路径不存在");
                progressAction?.Invoke(0);
                return;
            }
            // Duplicate reporting is off. The LocalResInfo list is turned into a map from resource
            // ID to file path.
            SaveLocalResourcesToCachePrivate(listRes, (List<LocalResInfo> dicFiles, string errInfo) =>
            {
                Dictionary<string, string> needInfo = new Dictionary<string, string>();
                if (dicFiles != null)
                {
                    foreach (var info in dicFiles)
                    {
                        needInfo.Add(info.m_ResourceId, info.m_filePath);
                    }
                    finish?.Invoke(needInfo, errInfo);
                }
                else
                {
                    finish?.Invoke(needInfo, errInfo);
                }
            }, progressAction, false);
        }

        /// <summary>
        /// 加载多个本地资源到缓存数据库 --- 不加载AB资源，只加载物模
        /// </summary>
        /// <param name="listRes">资源路径列表</param>
        public void SaveLocalResourcesToCache(List<string> listRes, AddLocalResourcesFinish finish, Action<float> progressAction)
        {
            if (listRes == null || listRes.Count == 0)
            {
                Dictionary<string, string> emptyInfo = new Dictionary<string, string>();
                finish?.Invoke(emptyInfo, "路径为空");
                progressAction?.Invoke(0);
                return;
            }
            // Identical path strings are removed first; differently written paths to the same file
            // stay separate.
            listRes = listRes.Distinct().ToList();
            List<BasicModel> listResInfo = new List<BasicModel>();
            for (int i = 0; i < listRes.Count; i++)
            {
                // Rejected paths are dropped without notice. If all are dropped, the private
                // method reports that every path was invalid.
                string checkPath = _localFileCacheMgr.CheckResPath(listRes[i]);
                if (String.IsNullOrEmpty(checkPath))
                {
                    listResInfo.Add(new BasicModel(listRes[i], LODValue.LOD0, ResStyle.NONE, ""));
                }
            }
            SaveLocalResourcesToCachePrivate(listResInfo, (List<LocalResInfo> dicFiles, string errInfo) =>
            {
                Dictionary<string, string> needInfo = new Dictionary<string, string>();
                if (dicFiles != null)
                {
                    foreach (var tmp in dicFiles)
                    {
                        needInfo.Add(tmp.m_ResourceId, tmp.m_filePath);
                    }
                    if (finish != null)
                    {
                        finish.Invoke(needInfo, errInfo);
                    }
                }
                else
                {
                    finish?.Invoke(needInfo, errInfo);
                }
            }, progressAction);
        }

        /// <summary>
        /// 单个添加具体的资源到 ResFactory 缓存数据库
        /// </summary>
        /// <param name="fileRes">文件资源模型</param>
        /// <param name="finish"></param>
        /// <param name="progressAction"></param>
        public void SaveLocalResourceToCacheByModel(BasicModel fileRes, AddLocalResourcesFinishs finish, Action<float> progressAction)
        {
            // A missing model or empty FilePath is answered with an empty dictionary and progress
            // 0.
            if (fileRes == null || string.IsNullOrEmpty(fileRes.FilePath))
            {
                Dictionary<string, BasicModel> emptyInfo = new Dictionary<string, BasicModel>();
                finish?.Invoke(emptyInfo, "传入资源路径为空");
                progressAction?.Invoke(0);
                return;
            }
            List<BasicModel> listRes = new List<BasicModel>();
            string checkPath = _localFileCacheMgr.CheckResPath(fileRes.FilePath);
            if (String.IsNullOrEmpty(checkPath))
            {
                listRes.Add(fileRes);
            }
            else
            {
                Dictionary<string, BasicModel> errInfo = new Dictionary<string, BasicModel>();
                finish?.Invoke(errInfo, "传入信息有误");
                progressAction?.Invoke(0);
                return;
            }

            SaveLocalResourcesToCachePrivate(listRes,
               (List<LocalResInfo> resList, string errMsg) =>
               {
                   // The result maps each resource ID to a new BasicModel built from the
                   // LocalResInfo with its stored file path.
                   Dictionary<string, BasicModel> needInfo = new Dictionary<string, BasicModel>();
                   // A null resList gives an empty result. Only the first entry for each
                   // resource ID is kept.
                   foreach (var tmp in resList ?? new List<LocalResInfo>())
                   {
                       if (!needInfo.ContainsKey(tmp.m_ResourceId))
                       {
                           BasicModel newTmp = new BasicModel(tmp);
                           newTmp.FilePath = tmp.m_filePath;
                           needInfo.Add(tmp.m_ResourceId, newTmp);
                       }
                   }
                   if (finish != null)
                   {
                       finish.Invoke(needInfo, errMsg);
                   }
               }, progressAction, false);
        }

        /// <summary>
        /// 多个添加具体的资源到 ResFactory 缓存数据库
        /// </summary>
        /// <param name="fileRes"></param>
        /// <param name="finish"></param>
        /// <param name="progressAction"></param>
        public void SaveLocalResourcesToCacheByModel(List<BasicModel> fileRes, AddLocalResourcesFinishs finish, Action<float> progressAction)
        {

            if (fileRes == null || fileRes.Count == 0)
            {
                Dictionary<string, BasicModel> emptyInfo = new Dictionary<string, BasicModel>();
                finish?.Invoke(emptyInfo, "路径全为空");
                progressAction?.Invoke(0);
                return;
            }

            List<BasicModel> listResInfo = new List<BasicModel>();
            // Keeps models whose path passes the check, dropping repeats by BasicModel equality.
            for (int i = 0; i < fileRes.Count; i++)
            {
                string checkPath = _localFileCacheMgr.CheckResPath(fileRes[i].FilePath);
                if (String.IsNullOrEmpty(checkPath))
                {
                    if (!listResInfo.Contains(fileRes[i]))
                    {
                        listResInfo.Add(fileRes[i]);
                    }
                }
            }
            SaveLocalResourcesToCachePrivate(listResInfo,
                 (List<LocalResInfo> resList, string errMsg) =>
                 {
                     Dictionary<string, BasicModel> needInfo = new Dictionary<string, BasicModel>();
                     foreach (var tmp in resList ?? new List<LocalResInfo>())
                     {
                         if (!needInfo.ContainsKey(tmp.m_ResourceId))
                         {
                             BasicModel newTmp = new BasicModel(tmp);
                             newTmp.FilePath = tmp.m_filePath;
                             needInfo.Add(tmp.m_ResourceId, newTmp);
                         }
                     }
                     if (finish != null)
                     {
                         finish.Invoke(needInfo, errMsg);
                     }
                 }, progressAction, false);
        }

        /// <summary>
        /// 添加本地资源返回 cs文件信息
        /// </summary>
        /// <param name="fileRes"></param>
        /// <param name="finish"></param>
        /// <param name="progressAction"></param>
        public void SaveLocalResAndInfoToCache(List<BasicModel> fileRes, LocalResourcesInfoAddFinishs finish, Action<float> progressAction)
        {
            if (fileRes == null || fileRes.Count == 0)
            {
                List<LocalResInfo> emptyInfo = new List<LocalResInfo>();
                finish?.Invoke(emptyInfo, "路径全为空");
                progressAction?.Invoke(0);
                return;
            }

            List<BasicModel> listResInfo = new List<BasicModel>();
            for (int i = 0; i < fileRes.Count; i++)
            {
                string checkPath = _localFileCacheMgr.CheckResPath(fileRes[i].FilePath);
                if (String.IsNullOrEmpty(checkPath))
                {
                    if (!listResInfo.Contains(fileRes[i]))
                    {
                        listResInfo.Add(fileRes[i]);
                    }
                }
            }
            // Duplicate reporting is on, and the raw LocalResInfo list reaches the caller
            // unchanged.
            SaveLocalResourcesToCachePrivate(listResInfo, finish, progressAction, true);
        }

        void SaveLocalResourcesToCachePrivate(List<BasicModel> fileRes, LocalResourcesInfoAddFinishs finish, Action<float> progressAction, bool getDuplicate = false)
        {
            // Reset before any check, so even the empty return below leaves isOver false.
            _localFileCacheMgr.isOver = false;
            if (fileRes.Count == 0)
            {
                List<LocalResInfo> emptyInfo = new List<LocalResInfo>();
                finish?.Invoke(emptyInfo, "全是非法路径");
                progressAction?.Invoke(0);
                return;
            }
            // The copy ID ties the progress entry polled in Update to the task run by
            // LocalFileCacheMgr.
            string copyID = Guid.NewGuid().ToString();
            if (progressAction != null)
            {
                // Only a non-null progress callback is registered; without one, Update has nothing
                // to report for this task.
                copyProgressDic.Add(copyID, progressAction);
            }
            _localFileCacheMgr.AddLocalResToCache(copyID, fileRes,
                                                   (List<LocalResInfo> listIDs, string errMsg) =>
                                                   {
                                                       // Set before finish runs, so on the next Update
                                                       // every remaining progress listener gets 1 and is
                                                       // removed.
                                                       _localFileCacheMgr.isOver = true;
                                                       finish?.Invoke(listIDs, errMsg);
                                                   }, getDuplicate);
        }

        /// <summary>
        /// 从ResFactory 缓存数据库中导出数据
        /// </summary>
        /// <param name="listResID">资源Id列表</param>
        /// <param name="destPath">导出缓存地址</param>
        /// <param name="finish"></param>
        /// <param name="progressAction"></param>
        public void ExportResFromCache(List<string> listResID, string destPath, ExportCacheFinish finish, Action<float> progressAction)
        {
            // isOver is reset even when validation fails below.
            _localFileCacheMgr.isOver = false;
            if (listResID == null || listResID.Count == 0)
            {
                List<string> emptyInfo = new List<string>();
                finish?.Invoke(emptyInfo, "ID列表不能为空");
                progressAction?.Invoke(0);
                return;
            }
            if (string.IsNullOrEmpty(destPath))
            {
                List<string> emptyInfo = new List<string>();
                finish?.Invoke(emptyInfo, "保存目录不能为空");
                progressAction?.Invoke(0);
                return;
            }
            // The target folder is created if missing.
            if (!System.IO.Directory.Exists(destPath))
            {
                System.IO.Directory.CreateDirectory(destPath);
            }
            // A separator is appended when absent: "C:/out" becomes "C:/out/".
            if (!destPath.EndsWith("/") && !destPath.EndsWith("\\"))
            {
                destPath += "/";
            }
            // Repeated IDs are removed, then empty ones are skipped when building models.
            listResID = listResID.Distinct().ToList();
            string copyID = Guid.NewGuid().ToString();
            if (progressAction != null)
            {
                copyProgressDic.Add(copyID, progressAction);
            }
            List<BasicModel> listAssetModel = new List<BasicModel>();
            for (int i = 0; i < listResID.Count; i++)
            {
                if (!string.IsNullOrEmpty(listResID[i]))
                {
                    listAssetModel.Add(new BasicModel(listResID[i], LODValue.LOD0, ResStyle.NONE, ""));
                }
            }
            _localFileCacheMgr.ExportResCache(copyID, listAssetModel, destPath,
                                 (List<BasicModel> listIDs, string errMsg) =>
                                 {
                                     // A non-null list counts as finished: isOver is set and the
                                     // IDs are extracted. A null list removes the progress entry
                                     // here and reports 0.
                                     if (listIDs != null)
                                     {
                                         _localFileCacheMgr.isOver = true;
                                         List<string> listResIDs = new List<string>();
                                         foreach (var tmp in listIDs)
                                         {
                                             listResIDs.Add(tmp.ResourceId);
                                         }
                                         finish?.Invoke(listResIDs, errMsg);
                                     }
                                     else
                                     {
                                         List<string> listFails = new List<string>();
                                         finish?.Invoke(listFails, errMsg);
                                         //移除代理
                                         if (copyProgressDic.ContainsKey(copyID))
                                         {
                                             copyProgressDic[copyID] = null;
                                             copyProgressDic.Remove(copyID);
                                         }
                                         progressAction?.Invoke(0);
                                     }
                                 }, false);
        }

        /// <summary>
        /// 从ResFactory 缓存数据库中导出数据
        /// </summary>
        /// <param name="listResID">资源模型列表</param>
        /// <param name="destPath">导出缓存地址</param>
        /// <param name="finish"></param>
        /// <param name="progressAction"></param>
        public void ExportResFromCache(List<BasicModel> listResID, string destPath, ExportCacheFinishs finish, Action<float> progressAction)
        {
            _localFileCacheMgr.isOver = false;
            if (listResID == null || listResID.Count == 0)
            {
                List<BasicModel> emptyInfo = new List<BasicModel>();
                finish?.Invoke(emptyInfo, "ID列表不能为空");
                progressAction?.Invoke(0);
                return;
            }
            if (string.IsNullOrEmpty(destPath))
            {
                List<BasicModel> emptyInfo = new List<BasicModel>();
                finish?.Invoke(emptyInfo, "保存目录不能为空");
                progressAction?.Invoke(0);
                return;
            }
            if (!System.IO.Directory.Exists(destPath))
            {
                System.IO.Directory.CreateDirectory(destPath);
            }
            if (!destPath.EndsWith("/") && !destPath.EndsWith("\\"))
            {
                destPath += "/";
            }

            #region
            //去重
            for (int i = 0; i < listResID.Count; i++)
            {
                for (int j = listResID.Count - 1; j > i; j--)
                {
                    if (listResID[i].Equals(listResID[j]))
                    {
                        listResID.RemoveAt(j);
                    }
                }
            }
            #endregion
            string copyID = Guid.NewGuid().ToString();
            if (progressAction != null)
            {
                copyProgressDic.Add(copyID, progressAction);
            }
            // The last argument is true, where the string overload passes false.
            _localFileCacheMgr.ExportResCache(copyID, listResID, destPath,
                                 (List<BasicModel> listIDs, string errMsg) =>
                                 {
                                     if (listIDs != null)
                                     {
                                         _localFileCacheMgr.isOver = true;
                                         finish?.Invoke(listIDs, errMsg);
                                     }
                                     else
                                     {
                                         progressAction?.Invoke(0);
                                         //移除代理
                                         if (copyProgressDic.ContainsKey(copyID))
                                         {
                                             copyProgressDic[copyID] = null;
                                             copyProgressDic.Remove(copyID);
                                         }
                                         progressAction?.Invoke(0);
                                         List<BasicModel> emptyInfo = new List<BasicModel>();
                                         finish?.Invoke(emptyInfo, errMsg);
                                     }
                                 }, true);
        }

        /// <summary>
        /// 将指定文件夹中的本地缓存数据导入到ResFactory 缓存数据库中（需C#文件才可导入）
        /// </summary>
        /// <param name="sourcePath">指定文件夹目录</param>
        /// <param name="finish"></param> 
        /// <param name="progressAction"></param> 
        /// <param name="bCover">是否覆盖</param> 
        public void ImportResToCache(string sourcePath, ImportCacheFinish finish, Action<float> progressAction, bool bCover = true)
        {
            // isOver is reset before validation.
            _localFileCacheMgr.isOver = false;
            if (string.IsNullOrEmpty(sourcePath))
            {
                List<string> emptyInfo = new List<string>();
                finish?.Invoke(emptyInfo, "导入目录不能为空");
                progressAction?.Invoke(0);
                return;
            }
            // The source folder is normalised like a cache path, with forward slashes and a
            // trailing slash.
            sourcePath = CheckCachePath(sourcePath);
            string copyID = Guid.NewGuid().ToString();
            if (progressAction != null)
            {
                copyProgressDic.Add(copyID, progressAction);
            }
            // bCover is passed through; it defaults to true.
            _localFileCacheMgr.ImportResCache(copyID, sourcePath,
                                 (List<string> listIDs, string errMsg) =>
                                 {
                                     if (listIDs != null)
                                     {
                                         _localFileCacheMgr.isOver = true;
                                         finish?.Invoke(listIDs, errMsg);
                                     }
                                     else
                                     {
                                         List<string> emptyInfo = new List<string>();
                                         finish?.Invoke(emptyInfo, errMsg);
                                         //移除代理
                                         if (copyProgressDic.ContainsKey(copyID))
                                         {
                                             copyProgressDic[copyID] = null;
                                             copyProgressDic.Remove(copyID);
                                         }
                                         progressAction?.Invoke(0);
                                     }
                                 }, bCover);
        }

        /// <summary>
        /// 应用退出中断本地任务
        /// </summary>
        public void StopLocalFileCacheTask()//如果外部进程强行杀死，可以提前调用此接口。
        {
            // Can be called ahead of a forced shutdown to stop local copy tasks.
            _localFileCacheMgr.StopLocalFileCacheTask();
        }

        /// <summary>
        /// 将本地数据库中指定文件夹中的本地缓存数据导入到ResFactory 缓存数据库中（需C#文件才可导入）
        /// </summary>
        /// <param name="sourcePath">指定文件夹目录</param>
        /// <param name="listResID">ID查询列表</param>
        /// <param name="finish"></param> 
        /// <param name="progressAction"></param> 
        /// <param name="bAccurate">是否精确匹配</param>
        /// <param name="bCover">是否覆盖</param>
        public void ImportAppointedResToCache(string sourcePath, List<BasicModel> listResID, ImportResFinish finish, Action<float> progressAction, bool bAccurate = false, bool bCover = true)
        {
            _localFileCacheMgr.isOver = false;
            // Both a source folder and a non-empty ID list are required.
            if (string.IsNullOrEmpty(sourcePath) || listResID == null || listResID.Count == 0)
            {
                List<BasicModel> emptyInfo = new List<BasicModel>();
                finish?.Invoke(emptyInfo, "导入目录不能为空");
                progressAction?.Invoke(0);
                return;
            }
            sourcePath = CheckCachePath(sourcePath);
            string copyID = Guid.NewGuid().ToString();
            if (progressAction != null)
            {
                copyProgressDic.Add(copyID, progressAction);
            }
            _localFileCacheMgr.ImportAppointedResCache(copyID, sourcePath, listResID,
                                 (List<BasicModel> listIDs, string errMsg) =>
                                 {
                                     if (listIDs != null)
                                     {
                                         _localFileCacheMgr.isOver = true;
                                     }
                                     else
                                     {
                                         //移除代理
                                         if (copyProgressDic.ContainsKey(copyID))
                                         {
                                             copyProgressDic[copyID] = null;
                                             copyProgressDic.Remove(copyID);
                                         }
                                         progressAction?.Invoke(0);
                                         // A null result becomes an empty list, so finish always
                                         // gets a list.
                                         listIDs = new List<BasicModel>();
                                     }
                                     finish?.Invoke(listIDs, errMsg);
                                 }, bCover, bAccurate);
        }

        public static GameObject LoadThirdPluginsRes(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                MyDebug.Log("传入参数不能为空！", LogType.Warning);
                return null;
            }
            //获取资源路径
            string abpath = GetABPathByMoudle(path);
            // The asset name is the last path segment up to its first dot: "Mod/Thing.ab" gives
            // "Thing".
            string asset_name = GetAssetName(path);
            // "Error" is the helpers' marker for no bundle found.
            if (abpath.CompareTo("Error") == 0)
            {
                MyDebug.Log("Cant't find the Pcakage", LogType.Warning);
                return null;
            }
            //从AB包中加载
            if (!(Application.platform == RuntimePlatform.Android))
            {
                // File.Exists works here because the streaming assets folder is a normal folder
                // off Android.
                if (System.IO.File.Exists(abpath))
                {
                    AssetBundle ab = AssetBundle.LoadFromFile(abpath);
                    if (ab != null)
                    {
                        // Reading .asset right away makes the async request complete before this
                        // line returns.
                        UnityEngine.Object asset = ab.LoadAssetAsync(asset_name).asset;
                        // Unload(false) frees the bundle but keeps the asset just loaded, so it
                        // can still be instantiated.
                        ab.Unload(false);
                        if (asset != null)
                        {
                            GameObject loadobject = UnityEngine.Object.Instantiate(asset) as GameObject;
                            if (loadobject != null)
                            {
                                return loadobject;
                            }
                        }
                    }
                }
                // Falls back to Resources.Load with the caller's original path.
                abpath = path;
                GameObject node = Resources.Load<GameObject>(abpath);
                if (node != null)
                {
                    GameObject loadobject = UnityEngine.Object.Instantiate(node);
                    if (loadobject != null)
                    {
                        return loadobject;
                    }
                }
            }
            else
            {
                // No existence check: on Android the path is a jar URL inside the package, which
                // File.Exists cannot see.
                AssetBundle ab = AssetBundle.LoadFromFile(abpath);
                if (ab != null)
                {
                    UnityEngine.Object asset = ab.LoadAssetAsync(asset_name).asset;
                    ab.Unload(false);
                    if (asset != null)
                    {
                        GameObject loadobject = UnityEngine.Object.Instantiate(asset) as GameObject;
                        if (loadobject != null)
                        {
                            return loadobject;
                        }
                    }
                }
                else
                {
                    // Retries with the ".assetbundle" suffix when the ".ab" bundle fails to load.
                    if (abpath.EndsWith(ResourceABPackage))
                    {
                        abpath = abpath.Replace(ResourceABPackage, ResourceAseBundlePackage);
                    }
                    ab = AssetBundle.LoadFromFile(abpath);
                    if (ab != null)
                    {
                        UnityEngine.Object asset = ab.LoadAssetAsync(asset_name).asset;
                        ab.Unload(false);
                        if (asset != null)
                        {
                            GameObject loadobject = UnityEngine.Object.Instantiate(asset) as GameObject;
                            if (loadobject != null)
                            {
                                return loadobject;
                            }
                        }
                    }
                    else
                    {
                        // Resources.Load is tried only if both bundle loads fail.
                        abpath = path;
                        GameObject node = Resources.Load<GameObject>(abpath);
                        if (node != null)
                        {
                            GameObject loadobject = UnityEngine.Object.Instantiate(node);
                            if (loadobject != null)
                            {
                                return loadobject;
                            }
                        }
                    }
                }
            }
            MyDebug.Log("ResourceLoadUtils.LoadGameObjectByPath error: cannot be load " + asset_name, LogType.Warning);
            return null;
        }

        /// <summary>
        /// Older overload taking folder and asset name separately; it logs at error level, not
        /// warning.
        /// </summary>
        [Obsolete("该接口已弃用， 为了兼容NuGet的目录结构，可以改为使用 LoadThirdPluginsRes(string path)")]
        public static GameObject LoadThirdPluginsRes(string moudle, string assetName)
        {
            // Built under streaming assets from the folder and asset name.
            string abpath = GetABPathByMoudle(moudle, assetName);
            if (abpath.CompareTo("Error") == 0)
            {
                MyDebug.Log("Cant't find the Pcakage", LogType.Error);
                return null;
            }
            //从AB包中加载
            if (System.IO.File.Exists(abpath))
            {
                AssetBundle ab = AssetBundle.LoadFromFile(abpath);
                if (ab != null)
                {
                    UnityEngine.Object asset = ab.LoadAssetAsync(assetName).asset;
                    ab.Unload(false);
                    if (asset != null)
                    {
                        GameObject loadobject = UnityEngine.Object.Instantiate(asset) as GameObject;
                        if (loadobject != null)
                        {
                            return loadobject;
                        }
                    }
                }
            }
            //从外部文件加载
            abpath = GetPrefabPathByMoudle(moudle, assetName);
            // Fallback path under Resources, "moudle/assetName".
            GameObject node = Resources.Load<GameObject>(abpath);
            if (node != null)
            {
                GameObject loadobject = UnityEngine.Object.Instantiate(node);
                if (loadobject != null)
                {
                    return loadobject;
                }
            }
            MyDebug.Log("ResourceLoadUtils.LoadGameObjectByPath error: cannot be load " + assetName, LogType.Error);
            return null;
        }

        private static string GetPrefabPathByMoudle(string moudle, string assetName)
        {
            return moudle + "/" + assetName;//路径方式 LogSystemLoadGetJSON/prefab_name
        }

        /// <summary>
        /// 获取文件名字
        /// </summary>
        /// <param name="assetPath"></param>
        /// <returns></returns>
        private static string GetAssetName(string assetPath)
        {
            // Fewer than two segments is rejected: "Thing" alone gives "" and a warning.
            string[] path = assetPath.Split('/');
            if (path.Length < 2)
            {
                MyDebug.Log(assetPath + " 资源路径不正确", LogType.Warning);
                return "";
            }
            string assetName = path[path.Length - 1];
            if (assetName.Contains(ResourceABPackage) || assetName.Contains(ResourceAseBundlePackage))
            {
                string[] names = assetName.Split('.');
                assetName = names[0];
            }
            return assetName;
        }
        private static string GetABPathByMoudle(string moudle, string assetName)
        {
            // Streaming assets path, e.g. "<streamingAssets>/Mod/Thing".
            string abpath = Application.streamingAssetsPath + "/" + moudle + "/" + assetName;//路径方式 LogSystemLoadGetJSON/prefab_name
            if (assetName.Contains(ResourceABPackage) || assetName.Contains(ResourceAseBundlePackage))
            {
                return abpath;
            }
            //先获取ab包的名字
            abpath += ResourceABPackage;
            // If the ".ab" file is missing, the ".assetbundle" path is returned without checking
            // that it exists.
            if (System.IO.File.Exists(abpath))
            {
                return abpath;
            }
            if (abpath.EndsWith(ResourceABPackage))
            {
                abpath = abpath.Replace(ResourceABPackage, ResourceAseBundlePackage);
                return abpath;
            }
            MyDebug.Log("There is None AB you want", LogType.Warning);
            return "Error";
        }

        private static string GetABPathByMoudle(string assetPath)
        {
            string abpath = "";
            // Base folder by platform: Android uses the package jar URL, iOS the Raw folder under
            // dataPath, others the streaming assets path.
            if (Application.platform == RuntimePlatform.Android)
            {
                abpath = "jar:file://" + Application.dataPath + "!/assets/" + assetPath;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                abpath = Application.dataPath + "/Raw/" + assetPath;
            }
            else
            {
                abpath = Application.streamingAssetsPath + "/" + assetPath;
            }//IOS没确认 根据原来的加载方式来的

            if (assetPath.Contains(ResourceABPackage) || assetPath.Contains(ResourceAseBundlePackage))
            {
                return abpath;
            }
            //先获取ab包的名字
            abpath += ResourceABPackage;
            // On Android the ".ab" path is returned unchecked, since files inside the package
            // cannot be tested with File.Exists.
            if (Application.platform == RuntimePlatform.Android)
            {
                return abpath;
            }
            if (System.IO.File.Exists(abpath))
            {
                return abpath;
            }
            if (abpath.EndsWith(ResourceABPackage))
            {
                abpath = abpath.Replace(ResourceABPackage, ResourceAseBundlePackage);
                return abpath;
            }
            MyDebug.Log("There is None AB you want", LogType.Warning);
            return "Error";
        }
        #region 保留对外接口  有需要的话使用

        /// <summary>
        /// 通过类型，id和其他信息，判断是否存在此资源
        /// </summary>
        /// <param name="modelInfo"></param>
        /// <returns></returns>
        public bool IsSingleResExsit(BasicModel modelInfo)
        {
            // An invalid model gives "", and File.Exists("") is false, so this returns false.
            string localPath = GetFilePathWithInfo(modelInfo);
            if (File.Exists(localPath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断多个资源是否存在
        /// </summary>
        /// <param name="modelInfo">工厂资源模型</param>
        /// <param name="finished">反馈是否存在多个资源</param>
        public void IsCombinResExsit(BasicModel modelInfo, CheckResExistFinish finished)
        {
            if (modelInfo == null)
            {
                MyDebug.Log("传入参数为空", LogType.Warning);
                finished?.Invoke(false);
                return;
            }
            // Models failing the GUID check end at once with false.
            if (!_fileMgr.IsGuid(modelInfo.ResourceId))
            {
                MyDebug.Log("传入GUID不合法", LogType.Warning);
                finished?.Invoke(false);
                return;
            }
            _fileMgr.IsResExist(modelInfo, (bool finish) =>
                {
                    NetResInfoMgr.Instance.DeleteNetInfo(modelInfo.ResourceId);
                    finished?.Invoke(finish);
                }, modelInfo.StrCoverage);
        }

        /// <summary>
        /// 判断数据是否需要重新下载 适用于继续下载接口
        /// </summary>
        /// <param name="modelInfo"></param>
        /// <param name="finish"></param>
        public void CheckResIsNeedUpdate(BasicModel modelInfo, CheckResExistFinish finish)
        {
            if (modelInfo == null)
            {
                MyDebug.Log("传入参数为空", LogType.Warning);
                finish?.Invoke(false);
                return;
            }
            // Unlike IsCombinResExsit, no GUID check is made here.
            _fileMgr.CheckResNeedUpdate(modelInfo, (bool IsExits) =>
            {
                NetResInfoMgr.Instance.DeleteNetInfo(modelInfo.ResourceId);
                finish?.Invoke(IsExits);
            }, modelInfo.StrCoverage);
        }
        #endregion


        /// <summary>
        /// 设置下载线程的超时时间，默认是10秒判断超时
        /// </summary>
        /// <param name="num">超时时间（秒）</param>
        public void SetRequestTimeout(int num)
            {
                // Negative values are refused and zero is accepted; the value is in seconds.
                if (num < 0)
                {
                    Debug.Log("设置的网络请求超时时数不能小于0秒");
                    return;
                }
                _fileMgr._downloadMgr.RequestTimeout = num;
            }
        private string CheckCachePath(string tmpCachePath)
            {
                if (string.IsNullOrEmpty(tmpCachePath))
                {
                    MyDebug.Log("缓存文件目录不存在（为空）", LogType.Error);
                    return "";
                }
                // Matches characters in the CJK range U+4E00 to U+9FA5; this only warns, and the
                // path is still used.
                if (Regex.IsMatch(tmpCachePath, @"[\u4e00-\u9fa5]+"))
                {
                    MyDebug.Log("建议不使用带中文的缓存路径！！！", LogType.Warning);
                }
                if (tmpCachePath.Contains("\\"))
                {
                    tmpCachePath = tmpCachePath.Replace("\\", "/");
                }
                if (!tmpCachePath.EndsWith("/"))
                {
                    tmpCachePath += "/";
                }
                return tmpCachePath;
            }

            private void SetCacheHoldTime(float num)
            {
                if (num < 0)
                {
                    MyDebug.Log("设置的缓存保持时间不能小于0秒", LogType.None);
                    return;
                }
                // Sets a static hold time shared by every ResCacheMgr user.
                ResCacheMgr.HoldTime = num;
            }


            /// <summary>
            /// Set only at the end of a successful Init; cleared in OnDestroy.
            /// </summary>
            private bool isInit = false;
            /// <summary>
            /// Latch used by Update; once true, it is never reset here.
            /// </summary>
            private bool bResFactoryNull = false;
            private const string ChangeAuthorityMessage = "OnQUANONEXAuthorityUpdate";


            /// <summary>
            /// 停止下载任务
            /// </summary>
            /// <param name="id"></param>
            [Obsolete("该接口已弃用， 请使用DownloadTaskStop(string taskID, Action<bool> stopSuccessAction)")]
            public void StopDownloadTask(string id)
            {
                if (string.IsNullOrEmpty(id))
                {
                    MyDebug.Log("传入ID不能为空", LogType.Warning);
                    return;
                }
                // The stop result is ignored by the empty callback.
                DownloadQueueMgr.Instance.DownloadTaskStop(id, (bool result) =>
               {

               });
            }

            private delegate void GetHostFinished(string host);
        }
    }

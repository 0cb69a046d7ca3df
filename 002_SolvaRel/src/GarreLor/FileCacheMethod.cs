/*
 * Manages an on-disk cache of downloaded files and logos backed by the shared SqlClient database.
 * Init or SetInit first opens the database under a data folder, creates a FileCacheClient and a
 * LogoCacheClient, and makes the cache subfolders; most other methods dereference those clients,
 * so they must come after that setup. Rows store paths relative to the client's data path: lookups
 * filter the list from GetAllCacheDatas and then prepend GetDataPath to build full paths. The Del
 * methods remove one file plus its row, the Clear methods work on rows chosen by path text or
 * flags, and CleanCacheFiles empties folders on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using ObnoBex;

namespace GarreLor
{
    /// <summary>
    /// Contract implemented by FileCacheMgr below, covering setup, saving, lookup, deletion and
    /// clearing of cache records.
    /// </summary>
    internal interface IFileCacheMgr
    {
        /// <summary>
        /// 初始化
        /// </summary>
        void Init(string dataPath, string dbName = "");
        /// <summary>
        /// 按客户指定设置缓存，重启后生效
        /// </summary>
        /// <param name="dataPath">数据缓存路径，文件夹路径，可相对路径</param>
        /// <param name="dbName">数据库名字，主要用于文件完整性验证</param>
        /// <returns></returns>
        bool SetInit(string dataPath, string dbName);

        /// <summary>
        /// Returns the file cache client's data path, the prefix that stored relative FilePath
        /// values are appended to.
        /// </summary>
        string GetDataPath();
        /// <summary>
        /// 刷新缓存路径
        /// </summary>
        void SetCachePath();
        /// <summary>
        /// 保存文件资源缓存
        /// </summary>
        void SaveFileCache(string id, string resourceId, string filePath, LODValue lod, ResStyle resStyle, string category = "", string platform = "", string version = "", string md5 = "", bool bLocal = false);
        /// <summary>
        /// 保存logo缓存
        /// </summary>
        void SaveLogoCache(string id, string version, string localLogoPath, LogoModel addModel);
        /// <summary>
        /// 清理缓存文件（直接删除缓存目录）
        /// </summary>
        /// <param name="type">缓存类型</param>
        void CleanCacheFiles(CachePath type);
        /// <summary>
        /// 删除数据库文件缓存
        /// </summary>
        /// <param name="model"></param>
        bool DelFileCache(BasicModel model);
        /// <summary>
        /// 删除指定项目下URL地址的文件缓存
        /// </summary>
        /// <param name="url"></param>
        bool DelUrlCache(string url);
        /// <summary>
        /// 删除数据库文件缓存
        /// </summary>
        /// <param name="model"></param>
        bool DelFileCacheByModel(DownloadModel model);
        /// <summary>
        /// 删除Logo缓存
        /// </summary>
        /// <param name="model"></param>
        bool DelLogoCache(LogoModel model);
        /// <summary>
        /// 删除Url缓存
        /// </summary>
        /// <param name="url"></param>
        bool DelFileByUrl(string url);

        /// <summary>
        /// 清空指定缓存（除指定缓存）
        /// </summary>
        void CacheCache(CachePath type);
        /// <summary>
        /// 清空文件缓存
        /// </summary>
        void ClearFileCache();
        /// <summary>
        /// 清空logo缓存
        /// </summary>
        void ClearLogoCache();
        /// <summary>
        /// 清空本地文件缓存
        /// </summary>
        void ClearLocalFileCache();
        /// <summary>
        /// 清空语言缓存
        /// </summary>
        void ClearOtherCache();
        /// <summary>
        /// 清空插件缓存
        /// </summary>
        void ClearPluginCache();
        /// <summary>
        /// 清空所有缓存
        /// </summary>
        void ClearAllCache();

        /// <summary>
        /// 获取文件的本地路径
        /// </summary>
        string GetFilePathByResourceId(string resourceId, string category, string platform, string version, LODValue lodValue, ResStyle resStyle, bool exactMatch);

        /// <summary>
        /// 获取地址本地路径
        /// </summary>
        string GetUrlFilePath(FileCacheData data);

        /// <summary>
        /// 获取资源ID的所有本地路径
        /// </summary>
        List<string> GetFilePathsByResourceId(string resourceId);
        /// <summary>
        /// 获取Logo缓存
        /// </summary>
        string FindLogoPathByModel(LogoModel model);
        /// <summary>
        /// Turns a stored relative logo path into a full one by prefixing the logo client's data
        /// path.
        /// </summary>
        string LogoFilePath(string LocalLogoPath);

        /// <summary>
        /// 根据MD5验证码获取资源ID
        /// </summary>
        string GetResourceIdByMd5Code(string md5code, string sourcePath, out string filePath);
        /// <summary>
        /// 获取资源MD5码
        /// </summary>
        string GetMd5CodeByResourceId(string resourceId);
        /// <summary>
        /// 根据资源本地ID查询问价缓存
        /// </summary>
        FileCacheData FindFileCacheByResourceId(string resourceId, string category, string platform, string version, LODValue lod, ResStyle resStyle,bool exactMatch);
        /// <summary>
        /// 获取所有文件缓存
        /// </summary>
        List<FileCacheData> GetAllFileCache();

        /// <summary>
        /// 获取所有Logo缓存
        /// </summary>
        List<LogoCacheData> GetAllLogoCache();
        /// <summary>
        /// 查询Logo地址缓存
        /// </summary>
        LogoCacheData FindLogoCacheByModel(LogoModel model);
        /// <summary>
        /// 查询所文件缓存
        /// </summary>
        List<FileCacheData> FindFileCachesByResourceId(string resourceId);

        /// <summary>
        /// 获取文件路径
        /// </summary>
        string GetFilePath(FileCacheData cacheData);
        /// <summary>
        /// 获取指定类型的缓存路径
        /// </summary>
        string GetCacheDir(CachePath type);
        /// <summary>
        /// 关闭数据库
        /// </summary>
        void CloseCache();
        /// <summary>
        /// 刷新缓存列表
        /// </summary>
        void ReFreshCache();
    }

    /// <summary>
    /// 缓存管理
    /// </summary>
    internal class FileCacheMgr : IFileCacheMgr
    {
        //is Init Succeed?
        bool _isInit = false;

        /// <summary>
        /// Both clients are null until Init succeeds or SetInit gets past its database step; most
        /// members below dereference them without a null check.
        /// </summary>
        FileCacheClient _fileCacheClient;
        LogoCacheClient _logoCacheClient;

        /// <summary>
        /// Inside this class the name CachePath in an expression means this string, not the enum,
        /// so enum values are written GarreLor.CachePath.X.
        /// </summary>
        private const string CachePath = "cache/";//缓存位置
        /// <summary>
        /// Folder names relative to the data path: GetCacheDir appends them to it, and the Clear
        /// methods look for them as substrings of stored FilePath values.
        /// </summary>
        public const string CacheLogoPath = ("cache/logo/");
        public const string CacheFilePath = ("cache/file/");
        public const string CachePluginPath = ("cache/plugin/");
        public const string CacheOtherPath = ("cache/other/");
        public const string CacheLocalFilePath = ("cache/localfile/");

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init(string dataPath, string dbName="")
        {
            // Only the first successful call builds the database and the clients. An empty
            // dataPath throws ArgumentNullException out of this method. If the build fails, the
            // method returns before SetCachePath with _isInit still false, so a later Init tries
            // again.
            if (!_isInit)
            {
                bool bInit = BuildSqlClientDB(dataPath, dbName, false);
                if (false == bInit)
                {
                    return;
                }
                // The clients are created only after the database opened, and both get the same
                // data path and database name.
                _fileCacheClient = new FileCacheClient();
                _logoCacheClient = new LogoCacheClient();
                _fileCacheClient.Init(dataPath, dbName);
                _logoCacheClient.Init(dataPath, dbName);
                _isInit = true;
            }
            // Runs on every call, even when already initialized, so each Init recreates any cache
            // folder removed since; exceptions are logged, not thrown.
            try
            {
                SetCachePath();
            }
            catch (Exception ex)
            {
                MyDebug.Log(ex.Message, LogType.Error);
            }
        }

        /// <summary>
        /// 按客户指定设置缓存，重启后生效
        /// </summary>
        /// <param name="dataPath">数据缓存路径，文件夹路径，可相对路径</param>
        /// <param name="dbName">数据库名字，主要用于文件完整性验证</param>
        /// <returns></returns>
        public bool SetInit(string dataPath, string dbName)
        {
            // Unlike Init, this always rebuilds: SqlClient ReInit reopens the database and new
            // clients replace the old ones whatever _isInit holds, and _isInit itself is left
            // unchanged.
            bool bInit = BuildSqlClientDB(dataPath, dbName, true);
            if (false == bInit)
            {
                return false;
            }
            _fileCacheClient = new FileCacheClient();
            _logoCacheClient = new LogoCacheClient();
            // If either client's SetInit throws, false is returned but the new clients stay
            // assigned.
            try
            {
                _fileCacheClient.SetInit(dataPath, dbName);
                _logoCacheClient.SetInit(dataPath, dbName);
            }
            catch
            {
                return false;
            }

            try
            {
                SetCachePath();
            }
            catch (Exception ex)
            {
                MyDebug.Log(ex.Message, LogType.Error);
                return false;
            }
            return true; 
        }
        /// <summary>
        /// 刷新本地存储
        /// </summary>
        public void SetCachePath()
        {
            //缓存文件夹生成
            CreateDirectory(GetCacheDir(GarreLor.CachePath.LoGo));
            // Five folders are made here (logo, file, plugin, other, local file) and Temp is not.
            // Before initialization each path is an empty string, and CreateDirectory only logs
            // the resulting failure.
            CreateDirectory(GetCacheDir(GarreLor.CachePath.File));
            CreateDirectory(GetCacheDir(GarreLor.CachePath.Plugin));
            CreateDirectory(GetCacheDir(GarreLor.CachePath.Other));
            CreateDirectory(GetCacheDir(GarreLor.CachePath.LocalFile));
        }

        public string GetDataPath()
        {
            // Before initialization _fileCacheClient is null, so this throws
            // NullReferenceException.
            return _fileCacheClient.GetDataPath();
        }
        /// <summary>
        /// 按路径初始化数据库
        /// </summary>
        /// <param name="dataPath"></param>
        /// <param name="dbName"></param>
        private bool BuildSqlClientDB(string dataPath, string dbName, bool isReInit)
        {
            // A null or empty dataPath throws instead of returning false, and neither Init nor
            // SetInit catches it. A missing folder is created first; failing to create it or to
            // open the database is logged and gives false.
            if (string.IsNullOrEmpty(dataPath))
                throw new ArgumentNullException("DataPath is Empty");
            if(!Directory.Exists(dataPath))
            {
                try
                {
                    Directory.CreateDirectory(dataPath);
                }
                catch(Exception ex)
                {
                    MyDebug.Log(ex.Message, LogType.Error);
                    return false;
                }
            }
            try
            {
                // SetInit passes true and gets ReInit, while Init passes false and gets Init.
                if (isReInit)
                    SqlClient.Instance.ReInit(dataPath, dbName);
                else
                    SqlClient.Instance.Init(dataPath, dbName);
            }
            catch(Exception ex)
            {
                MyDebug.Log(ex.Message, LogType.Error);
                return false;
            }
            return true;
            
        }
        /// <summary>
        /// 获取指定类型的缓存路径
        /// </summary>
        public string GetCacheDir(CachePath type)
        {
            // Each case is the data path plus a relative folder, e.g. data path "/app/data/" with
            // File gives "/app/data/cache/file/". The strings are joined with no separator added,
            // so the data path must end with one.
            switch (type)
            {
                case GarreLor.CachePath.File:
                    return GetCacheDir(CacheFilePath);
                case GarreLor.CachePath.LocalFile:
                    return GetCacheDir(CacheLocalFilePath);
                case GarreLor.CachePath.LoGo:
                    return GetCacheDir(CacheLogoPath);
                case GarreLor.CachePath.Other:
                    return GetCacheDir(CacheOtherPath);
                case GarreLor.CachePath.Plugin:
                    return GetCacheDir(CachePluginPath);
                // Temp ignores the data path and sits under Unity's persistentDataPath.
                case GarreLor.CachePath.Temp:
                    return Application.persistentDataPath+"/Temp/";
                // NONE reaches this case too, so GetCacheDir(NONE) throws
                // ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }
        private string GetCacheDir(string dir)
        {
            // Before initialization this returns an empty string, not the bare relative folder.
            if(_fileCacheClient!=null)
                return _fileCacheClient.GetDataPath() + dir;
            return string.Empty;
        }
        /// <summary>
        /// 保存文件cache
        /// </summary>
        public void SaveFileCache(string id, string resourceId, string filePath, LODValue lod, ResStyle resStyle,string category="",string platform="", string version="", string md5="",bool bLocal=false)
        {
            try
            {
                
                // An empty category becomes "NONE", and an empty or Platform.NONE platform becomes
                // the running platform, so the stored row and the lookup below use the same
                // values.
                if(string.IsNullOrEmpty(category))
                    category = GetDefaultCategory();
                if(string.IsNullOrEmpty(platform) || platform == Platform.NONE.ToString())
                    platform = UtilityMethod.GetPlatform();
                // Version is passed empty with exactMatch true, so this finds the row for the same
                // resource, category, LOD, style and platform whatever its version. Through this
                // method there is one row per such set, and saving version "2" over a row holding
                // "1" updates that row.
                var previousData  = FindFileCacheByResourceId(resourceId,category, platform,"", lod, resStyle, true);
                if (previousData == null)
                {
                    _fileCacheClient.AddFileCache(id, resourceId, lod, category, platform, filePath, version, md5, bLocal,false,resStyle);
                }
                else
                {
                    // UpdateCache runs only when FilePath or Version differ; a new md5 or bLocal
                    // with the same path and version leaves the row as it was, and id is used only
                    // for new rows.
                    if (previousData.FilePath != filePath || previousData.Version != version)
                        _fileCacheClient.UpdateCache(previousData.Id, lod, filePath, version, resStyle, category);
                }
            }
            catch (Exception ex)
            {
                // Failures from the lookup, insert or update propagate to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// 保存Logo缓存
        /// </summary>
        public void SaveLogoCache(string id, string version, string logoPath, LogoModel addModel)
        {
            try
            {
                // The logo row is found by model, and a new row is added when none exists.
                LogoCacheData previousData = FindLogoCacheByModel(addModel);
                if (previousData == null)
                {
                    _logoCacheClient.AddFileCache(id, version, logoPath, addModel);
                }
                else
                {                   
                    // An existing row is updated only when its path differs, so a new version
                    // saved under the same path is not recorded.
                    if (previousData.LogoPath != logoPath)
                        _logoCacheClient.UpdateCache(previousData.Id, logoPath, version);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 清理缓存图片
        /// </summary>
        public void CleanCacheFiles(CachePath type)
        {
            // Works on disk only; database rows are left in place here, since rows are handled by
            // CacheCache and the Clear methods.
            var path = "";
            switch (type)
            {
                // NONE empties the five data-path folders, but not Temp.
                case GarreLor.CachePath.NONE:
                    ClearAllCacheFile();
                    return;
                case GarreLor.CachePath.File:
                    path = GetCacheDir(GarreLor.CachePath.File);
                    break;
                case GarreLor.CachePath.LocalFile:
                    path = GetCacheDir(GarreLor.CachePath.LocalFile);
                    break;
                case GarreLor.CachePath.LoGo:
                    path = GetCacheDir(GarreLor.CachePath.LoGo);
                    break;
                case GarreLor.CachePath.Other:
                    path = GetCacheDir(GarreLor.CachePath.Other);
                    break;
                case GarreLor.CachePath.Plugin:
                    path = GetCacheDir(GarreLor.CachePath.Plugin);
                    break;
                case GarreLor.CachePath.Temp:
                    path = GetCacheDir(GarreLor.CachePath.Temp);
                    // Init does not create the temporary folder; with none there is nothing to clean.
                    if (!Directory.Exists(path))
                        return;
                    break;

            }
            // A type without a case leaves path empty; as with a missing folder,
            // Directory.GetDirectories then throws out of this method.
            ClearLocalFile(path);
           
        }

        private void ClearLocalFile(string path)
        {
            // Empties the folder but keeps the folder itself: subfolders go first with their
            // contents, then top-level files. A failing item is logged as a warning and the loop
            // moves on, so part of the content can remain.
            if(Directory.GetDirectories(path).Length != 0)
            {
                var dirs = Directory.GetDirectories(path);
                for (int i = 0; i < dirs.Length; i++)
                {

                    try
                    {
                        // The attribute flags are searched as text; e.g. "ReadOnly, Directory"
                        // contains ReadOnly, so the attributes are reset to Normal before the
                        // delete.
                        if (File.GetAttributes(dirs[i]).ToString().IndexOf("ReadOnly") != -1)
                        {
                            File.SetAttributes(dirs[i], FileAttributes.Normal);
                        }
                        Directory.Delete(dirs[i], true);
                    }
                    catch(Exception ex)
                    {
                        MyDebug.Log(ex.Message, LogType.Warning);
                    }
                }
            }
            if(Directory.GetFiles(path).Length!=0)
            {
                var files = Directory.GetFiles(path);
                for (int i = 0; i < files.Length; i++)
                {
                    try
                    {
                        if (File.GetAttributes(files[i]).ToString().IndexOf("ReadOnly") != -1)
                        {
                            File.SetAttributes(files[i], FileAttributes.Normal);
                        }
                        File.Delete(files[i]);
                    }
                    catch (Exception ex)
                    {
                        MyDebug.Log(ex.Message, LogType.Warning);
                    }
                }
            }
        }

        private void ClearAllCacheFile()
        {
            // Clears the folders that SetCachePath creates, in the order local file, logo, file,
            // plugin, other. A missing folder throws and stops the sequence, so the later folders
            // are left as they were.
            string localLogoPath = GetCacheDir(GarreLor.CachePath.LoGo);
            string fileCachePath = GetCacheDir(GarreLor.CachePath.File);
            string pluginCachePath = GetCacheDir(GarreLor.CachePath.Plugin);
            string otherCachePath = GetCacheDir(GarreLor.CachePath.Other);
            string localFilePath = GetCacheDir(GarreLor.CachePath.LocalFile);
            ClearLocalFile(localFilePath);
            ClearLocalFile(localLogoPath);
            ClearLocalFile(fileCachePath);
            ClearLocalFile(pluginCachePath);
            ClearLocalFile(otherCachePath);
        }

        /// <summary>
        /// 通过藏品ID，删除文件缓存
        /// </summary>
        public bool DelFileCache(BasicModel model)
        {
            // Platform is passed empty, so the lookup uses the running platform, and the model's
            // Version and ExactMatch decide which row matches.
            var cacheData = FindFileCacheByResourceId(model.ResourceId, model.Category, "", model.Version, model.Lod,model.resStyle,model.ExactMatch);

            if (cacheData != null)
            {
                // The file is deleted here; DelFileCache then drops the row from memory and the
                // database.
                string delFilePath = _fileCacheClient.GetDataPath() + cacheData.FilePath;
                bool fileDeleted = DeleteFile(delFilePath);
                _fileCacheClient.DelFileCache(cacheData);
                // The result reports only the file delete: the row is dropped even when the file
                // was missing or could not be deleted.
                return fileDeleted;
            }
            else
            {
                MyDebug.Log("找不到相应的资源", LogType.Warning);
                return false;
            }
        }
        /// <summary>
        /// 通过Url删除文件缓存
        /// </summary>
        public bool DelUrlCache(string url)
        {
            // The URL is looked up as a resource id with non-exact matching, LOD0 and style NONE,
            // so the category falls back from NONE to CONFIG_FILE to SOURCE_FILE on the running
            // platform.
            var cacheData = FindFileCacheByResourceId(url,  "", "", "", LODValue.LOD0, ResStyle.NONE,false);
            if (cacheData != null)
            {
                string delFilePath = _fileCacheClient.GetDataPath() + cacheData.FilePath;
                bool fileDeleted = DeleteFile(delFilePath);
                _fileCacheClient.DelFileCache(cacheData);
                return fileDeleted;
            }
            else
            {
                MyDebug.Log("找不到相应的资源", LogType.Warning);
                return false;
            }
        }
        /// <summary>
        /// 通过model删除缓存
        /// </summary>
        public bool DelFileCacheByModel(DownloadModel model)
        {
            // The category comes from VrLifeCategory and version is left blank, so any version of
            // the matching entry is picked.
            var cacheData = FindFileCacheByResourceId(model.ResourceId, model.VrLifeCategory, "", "", model.Lod, model.resStyle, model.ExactMatch);
            if (cacheData != null)
            {
                string delFilePath = _fileCacheClient.GetDataPath() + cacheData.FilePath;
                bool fileDeleted = DeleteFile(delFilePath);
                _fileCacheClient.DelFileCache(cacheData);
                return fileDeleted;
            }
            else
            {
                MyDebug.Log("找不到相应的资源", LogType.Warning);
                return false;
            }
        }

        /// <summary>
        /// 通过logomodel删除缓存
        /// </summary>
        public bool DelLogoCache(LogoModel model)
        {
            // Same order as DelFileCache: the logo file under the logo client's data path goes
            // first, then its row, and the result reflects only the file delete.
            var cacheData = FindLogoCacheByModel(model);
            if (cacheData != null)
            {
                string delFilePath = _logoCacheClient.GetDataPath() + cacheData.LogoPath;
                bool fileDeleted = DeleteFile(delFilePath);
                _logoCacheClient.DelLogoCache(cacheData);
                return fileDeleted;
            }
            else
            {
                MyDebug.Log("找不到相应的Logo资源", LogType.Warning);
                return false;
            }
        }

        /// <summary>
        /// 通过Url删除缓存
        /// </summary>
        public bool DelFileByUrl(string url)
        {
            // Same lookup and the same return rule as DelUrlCache.
            var cacheData = FindFileCacheByResourceId(url, "", "", "", LODValue.LOD0, ResStyle.NONE, false);
            if (cacheData != null)
            {
                string delFilePath = _logoCacheClient.GetDataPath() + cacheData.FilePath;
                bool fileDeleted = DeleteFile(delFilePath);
                _fileCacheClient.DelFileCache(cacheData);
                return fileDeleted;
            }
            else
            {
                MyDebug.Log("找不到相应的Url资源", LogType.Warning);
                return false;
            }
        }


        /// <summary>
        /// 清理本地缓存
        /// </summary>
        public void CacheCache(CachePath type)
        {
            // Only rows are handled here and files on disk stay. LocalFile has no case and Temp is
            // a no-op, so neither changes anything; local rows are handled only by
            // ClearLocalFileCache.
            switch (type)
            {
                case GarreLor.CachePath.NONE:
                    ClearAllCache();
                    break;
                case GarreLor.CachePath.File:
                    ClearFileCache();
                    break;
                case GarreLor.CachePath.LoGo:
                    ClearLogoCache();
                    break;
                case GarreLor.CachePath.Other:
                    ClearOtherCache();
                    break;
                case GarreLor.CachePath.Plugin:
                    ClearPluginCache();
                    break;
                case GarreLor.CachePath.Temp:
                    break;
            }
        }
        /// <summary>
        /// 清空Cache文件夹
        /// </summary>
        public void ClearFileCache()
        {
            // Row by row, entries whose FilePath contains cache/file/ go through
            // DelFileCacheTable. The database delete below uses a different test: non-local rows
            // with a non-empty version.
            var allData = _fileCacheClient.GetAllCacheDatas();
            for (int i = 0; i < allData.Count; i++)
            {
                if (allData[i].FilePath.Contains(CacheFilePath))
                {
                    _fileCacheClient.DelFileCacheTable(allData[i]);
                }
            }
            // Started with DoCommandAsync and not waited for before the method returns.
            SqlClient.Instance.Delete<FileCacheData>().Where("isLocal='0' and length(version) > 0").DoCommandAsync();
        }

        public void ClearLogoCache()
        {
            _logoCacheClient.CleanLogoDB();
        }

        /// <summary>
        /// Drops local rows from memory one by one, then a bulk async delete removes the isLocal
        /// rows from the database; the files stay.
        /// </summary>
        public void ClearLocalFileCache()
        {
            // Rows are picked by IsLocal, the same flag the isLocal='1' delete below tests.
            var allData = _fileCacheClient.GetAllCacheDatas();
            for (int i = 0; i < allData.Count; i++)
            {
                if (allData[i].IsLocal)
                {
                    _fileCacheClient.DelFileCacheTable(allData[i]);
                }
            }
            SqlClient.Instance.Delete<FileCacheData>().Where("isLocal='1'").DoCommandAsync();
        }

        /// <summary>
        /// 清除语言缓存
        /// </summary>
        public void ClearOtherCache()
        {
            // Entries under cache/other/ go through DelFileCacheTable one by one. The database
            // delete then removes non-local rows with an empty version, the counterpart of
            // ClearFileCache's non-empty-version test.
            var allData = _fileCacheClient.GetAllCacheDatas();
            for (int i = 0; i < allData.Count; i++)
            {
                if (allData[i].FilePath.Contains(CacheOtherPath))
                {
                    _fileCacheClient.DelFileCacheTable(allData[i]);
                }
            }
            SqlClient.Instance.Delete<FileCacheData>().Where("isLocal='0' and length(version) = 0").DoCommandAsync();

        }

        /// <summary>
        /// 清空插件缓存
        /// </summary>
        public void ClearPluginCache()
        {
            // Unlike the other Clear methods there is no bulk database delete: each row under
            // cache/plugin/ is removed by its id through DelFileDBByID.
            var allData = _fileCacheClient.GetAllCacheDatas();
            for (int i = 0; i < allData.Count; i++)
            {
                if (allData[i].FilePath.Contains(CachePluginPath))
                {
                    _fileCacheClient.DelFileDBByID(allData[i].Id, allData[i]);
                }
            }
        }

        /// <summary>
        /// 清空所有缓存
        /// </summary>
        public void ClearAllCache()
        {
            // Clears the tables in memory and in the database, but cached files on disk are not
            // touched; CleanCacheFiles(NONE) removes those.
            _fileCacheClient.Clear();
            _logoCacheClient.CleanLogoDB();
        }
        
        /// <summary>
        /// 获取文件的全部路径地址
        /// </summary>
        /// <param name="resourceId"></param>
        /// <param name="lodValue"></param>
        /// <returns></returns>
        public string GetFilePathByResourceId(string resourceId, string category, string platform, string version, LODValue lodValue, ResStyle resStyle, bool exactMatch)
        {
            var cacheData = FindFileCacheByResourceId(resourceId,category, platform, version, lodValue, resStyle, exactMatch);
            
            // "" when no row matches; otherwise data path plus the stored relative path, and the
            // file's existence is not checked.
            return cacheData == null ? "" : _fileCacheClient.GetDataPath() + cacheData.FilePath;
        }

        /// <summary>
        /// 获取地址文件的全部路径地址
        /// </summary>
        public string GetUrlFilePath(FileCacheData data)
        {
                // There is no null check, so data must be non-null, and the path is built even if
                // no such file exists.
                return _fileCacheClient.GetDataPath() + data.FilePath;
     
        }
        /// <summary>
        /// 获取资源id对应的所有版本路径地址
        /// </summary>
        public List<string> GetFilePathsByResourceId(string resourceId)
        {
            // One full path per non-logo row of the resource, in the order GetAllCacheDatas
            // returns them, with no filter on category, platform, LOD or version; an empty list
            // when there are none.
            List<string> filePaths = new List<string>();
            var cacheDatas = FindFileCachesByResourceId(resourceId);
            for (int i = 0; i < cacheDatas.Count; i++)
            {
                FileCacheData cacheModel = cacheDatas[i];
                filePaths.Add(_fileCacheClient.GetDataPath() + cacheModel.FilePath);
            }

            return filePaths;
        }
        /// <summary>
        /// 获取Logo缓存路径
        /// </summary>
        public string FindLogoPathByModel(LogoModel model)
        {
            // "" when the model has no logo row.
            var cacheData = FindLogoCacheByModel(model);
            return cacheData == null ? "" : _logoCacheClient.GetDataPath() + cacheData.LogoPath;
        }

        public string LogoFilePath(string LocalLogoPath)
        {
            return _logoCacheClient.GetDataPath() + LocalLogoPath;
        }
        /// <summary>
        /// 根据MD5验证码获取资源ID
        /// </summary>
        /// <param name="md5code"></param>
        /// <param name="sourcePath"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public string GetResourceIdByMd5Code(string md5code, string sourcePath, out string filePath)
        {
            //限定搜索范围
            List<FileCacheData> allFileCaches = _fileCacheClient.GetAllCacheDatas();
            // Only local rows (IsLocal) whose Md5Code equals md5code are candidates, kept in table
            // order.
            List<FileCacheData> filteredCaches = new List<FileCacheData>();
            for (int i = 0; i < allFileCaches.Count; i++)
            {
                if (allFileCaches[i].IsLocal)
                {
                    if (allFileCaches[i].Md5Code.CompareTo(md5code) == 0)
                    {
                        filteredCaches.Add(allFileCaches[i]);
                    }
                }
            }
            //没找到相关运行记录
            if (filteredCaches.Count == 0)
            {
                // No candidates: both the returned ID and filePath are empty.
                filePath = "";
                return "";
            }
            //提取当前文件名
            FileInfo info = new FileInfo(sourcePath);
            // sourceExtension stays empty when sourcePath does not exist, and the loop then takes
            // the first candidate.
            string sourceExtension = "";
            if (File.Exists(sourcePath))
            {
                sourceExtension = GetFileExtension.GetExtensionName(sourcePath);
            }

            //提取最佳扩展名匹配
            string foundResID = "";
            string foundPath = "";
            // The first candidate whose extension equals the source's wins; e.g. source a.png with
            // candidates x.jpg then y.png returns y.png's resource id and full path.
            for (int i = 0; i < filteredCaches.Count; i++)
            {
                foundPath = _fileCacheClient.GetDataPath() + filteredCaches[i].FilePath;
               
                string foundExtension = GetFileExtension.GetExtensionName(foundPath);
                if (string.IsNullOrEmpty(sourceExtension))
                {
                    foundResID = filteredCaches[i].ResourceId;
                    break;
                }
                if (sourceExtension.CompareTo(foundExtension) == 0)
                {
                    foundResID = filteredCaches[i].ResourceId;
                    break;
                }
            }
            // If no extension matched, the returned ID is empty while filePath holds the last
            // candidate's full path.
            filePath = foundPath;
            return foundResID;
        }

        /// <summary>
        /// 通过ResourceId获取md5
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public string GetMd5CodeByResourceId(string resourceId)
        {
            //限定搜索范围
            List<FileCacheData> allFileCaches = _fileCacheClient.GetAllCacheDatas();
            // Takes the first row with that resource id regardless of category, platform, LOD,
            // version or logo flag; "" when there is none.
            var filterCacheData = allFileCaches.FirstOrDefault(o => o.ResourceId == resourceId);
            if (filterCacheData == null)
            {
                return "";
            }
            return filterCacheData.Md5Code;
        }
        /// <summary>
        /// 通过藏品ID查询文件缓存
        /// </summary>
        public FileCacheData FindFileCacheByResourceId(string resourceId, string category, string platform, string version, LODValue lod, ResStyle resStyle,bool exactMatch)
        {
            // Copies the whole in-memory table and filters it on each lookup.
            List<FileCacheData> allCacheDatas = _fileCacheClient.GetAllCacheDatas();
            //过滤资源id,不包含Logo
            List<FileCacheData> resourceCaches = new List<FileCacheData>();
            // Rows of other resources and logo rows are dropped first; if none is left, null is
            // returned before any defaults are applied.
            for (int i = 0; i < allCacheDatas.Count; i++)
            {
                FileCacheData curCache = allCacheDatas[i];
                if (curCache.ResourceId == resourceId && !curCache.IsLogo)
                {
                    resourceCaches.Add(curCache);
                }
            }
            if (resourceCaches.Count == 0)
            {
                return null;
            }

            //默认分类
            if(string.IsNullOrEmpty(category))
            {
                // Empty category defaults to "NONE" and empty platform to the running platform,
                // matching the defaults SaveFileCache stores.
                category = GetDefaultCategory();
            }


            if(string.IsNullOrEmpty(platform))
            {
                platform = UtilityMethod.GetPlatform();
            }
            //查找特定版本
            if(string.IsNullOrEmpty(version))
            {
                //只查找匹配属性
                if (exactMatch)
                {
                    //验证属性
                   var exactData = resourceCaches.FirstOrDefault(o => o.ResourceId == resourceId && 
                                                                    o.Category == category && 
                                                                   o.LodValue == lod.ToString() &&
                                                                   o.StyleValue == resStyle.ToString() &&
                                                                   o.Platform == platform&&
                                                                    !o.IsLogo);
                    // With exactMatch only the given category is tried, and the result is null if
                    // that row is absent.
                    return exactData;
                }
                else
                {
                    //查找资源文件
                    var thisData = resourceCaches.FirstOrDefault(o => o.ResourceId == resourceId && 
                                                                    o.Category == category && 
                                                                    o.LodValue == lod.ToString() &&
                                                                    o.StyleValue == resStyle.ToString() &&
                                                                    o.Platform == platform &&
                                                                    !o.IsLogo);
                    //查找配置文件
                    if (thisData == null)
                    {
                        // The non-exact search falls back by category: the given one, then
                        // CONFIG_FILE, then SOURCE_FILE, each with the same LOD, style and
                        // platform. E.g. category "" becomes NONE; with only a SOURCE_FILE row for
                        // LOD0 on this platform, the third search returns it.
                        category = FileCategory.CONFIG_FILE.ToString();
                        thisData = resourceCaches.FirstOrDefault(o => o.ResourceId == resourceId &&
                                                                        o.Category == category && 
                                                                        o.LodValue == lod.ToString() &&
                                                                        o.StyleValue == resStyle.ToString() &&
                                                                        o.Platform == platform &&
                                                                        !o.IsLogo);
                    }
                    //查找通用文件
                    if (thisData == null)
                    {
                        category = FileCategory.SOURCE_FILE.ToString();
                        thisData = resourceCaches.FirstOrDefault(o => o.ResourceId == resourceId &&
                                                                        o.Category == category && 
                                                                        o.LodValue == lod.ToString() &&
                                                                        o.StyleValue == resStyle.ToString() &&
                                                                        o.Platform == platform &&
                                                                        !o.IsLogo);
                    }
                    // LOD and style are compared by enum name, so stored LodValue and StyleValue
                    // must hold names such as LOD0 and NONE.
                    return thisData;
                }
            }
            else
            {
                // A non-empty version needs a match on every field including version; exactMatch
                // and the category fallback play no part here.
                return resourceCaches.FirstOrDefault(o => o.ResourceId == resourceId &&
                                                        o.Category == category &&
                                                        o.LodValue == lod.ToString() &&
                                                        o.StyleValue == resStyle.ToString() &&
                                                        o.Platform == platform &&
                                                        o.Version == version &&
                                                        !o.IsLogo);
            }
        }

        /// <summary>
        /// 查询所有文件缓存
        /// </summary>
        public List<FileCacheData> GetAllFileCache()
        {
           return _fileCacheClient.GetAllCacheDatas();
        }
        /// <summary>
        /// 查询所有Logo缓存
        /// </summary>
        public List<LogoCacheData> GetAllLogoCache()
        {
            return _logoCacheClient.GetAllCacheDatas();
        }

        /// <summary>
        /// 查询Logo地址缓存
        /// </summary>
        public LogoCacheData FindLogoCacheByModel(LogoModel model)
        {
           return _logoCacheClient.FindLogoCacheByModel(model);
        }
        /// <summary>
        /// 查询所有版本文件缓存
        /// </summary>
        public List<FileCacheData> FindFileCachesByResourceId(string resourceId)
        {
            // The same filter as the first step of FindFileCacheByResourceId: every non-logo row
            // for the resource with no defaults applied, and an empty list when there are none.
            List<FileCacheData> fileCachess = new List<FileCacheData>();
            List<FileCacheData> allFileCaches = _fileCacheClient.GetAllCacheDatas();
            for (int i = 0; i < allFileCaches.Count; i++)
            {               
                if (allFileCaches[i].ResourceId == resourceId&&!allFileCaches[i].IsLogo)
                {
                    fileCachess.Add(allFileCaches[i]);
                }
            }

             return fileCachess;
        }
        
        public string GetFilePath(FileCacheData cacheData)
        {
            // "" for null; otherwise the path is built without checking that the file exists.
            return cacheData == null ? "" : _fileCacheClient.GetDataPath() + cacheData.FilePath;
        }
        /// <summary>
        /// 关闭数据库
        /// </summary>
        public void CloseCache()
        {
            // Goes through the file client only.
            _fileCacheClient.CloseCache();
        }
        /// <summary>
        /// 刷新缓存表
        /// </summary>
        public void ReFreshCache()
        {
            // Reloads both tables from the database, without pruning rows whose files are gone.
            _fileCacheClient.RefreshCache();
            _logoCacheClient.RefreshCache();
        }

        #region
        private string GetDefaultCategory()
        {
            // The enum name "NONE", used wherever a category is empty.
            return FileCategory.NONE.ToString();
        }

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="path"></param>
        private void CreateDirectory(string path)
        {
            try
            {
                // Paths containing jar:file are skipped and not created. Any other exception,
                // including one for a null or empty path, is logged and not rethrown.
                if (!path.Contains("jar:file"))
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
            }
            catch (Exception ex)
            {
                MyDebug.Log("创建文件夹[" + path + "]异常，原因[" + ex.Message + "]", LogType.Error);
            }
        }

        /// <summary>
        /// 删除文件(File)
        /// </summary>
        /// <param name="delFilePath"></param>
        /// <returns></returns>
        private bool DeleteFile(string delFilePath)
        {
            // True only when the file existed and was deleted; a missing file or a delete
            // exception is logged as an error and gives false. Each Del method above drops the row
            // whatever this returns.
            if (File.Exists(delFilePath))
            {
                try
                {
                    File.Delete(delFilePath);
                }
                catch (Exception ex)
                {
                    string str = string.Format("删除文件失败[{0}]异常，原因[{1}]", delFilePath, ex.Message);
                    MyDebug.Log(str, LogType.Error);
                    return false;
                }

                return true;
            }
            else
            {
                MyDebug.Log("本地找不到此文件", LogType.Error);
                return false;
            }
        }


        /// <summary>
        /// 删除文件夹(Dir)
        /// </summary>
        /// <param name="delDir"></param>
        private void DeleteDir(string delDir)
        {
            try
            {
                // Deletes the folder with all contents; a missing folder is a no-op and errors are
                // logged, not thrown.
                DirectoryInfo dir = new DirectoryInfo(delDir);
                if (dir.Exists)
                {
                    dir.Delete(true);//参数设置成true，强制删除的话，不给就报错
                }
            }
            catch (Exception ex)
            {
                string str = string.Format("删除文件夹失败[{0}]异常，原因[{1}]", delDir, ex.Message);
                MyDebug.Log(str, LogType.Error);
            }
        }
        #endregion
    }
}

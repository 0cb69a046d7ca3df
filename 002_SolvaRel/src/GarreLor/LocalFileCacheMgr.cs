/*
 * Moves resource files between outside folders and a file cache while keeping the cache database
 * in step. Adding hashes each source on a background thread (MD5 for files, a size-plus-count code
 * for folders) and sorts the sources into already cached and to be copied. New ones are copied
 * under fresh GUID names, with one database row saved per copy. Exporting writes the selected
 * records as an XML description at destPath and copies their files there; importing reads that
 * description from sourcePath, copies the listed files into the LocalFile or File cache folder and
 * only then writes the records to the database. SetFileCacheMgr must run before any of these
 * operations, and the four transfer operations report through finish callbacks instead of return
 * values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering;

namespace GarreLor
{
    class LocalFileCacheMgr
    {
        /// <summary>
        /// Cache database and folder provider; it stays null until SetFileCacheMgr is called, and
        /// the add, export, import, clear and MD5 lookups all use it.
        /// </summary>
        private IFileCacheMgr _cacheMgr;
        /// <summary>
        /// Single copy client created in the constructor and shared by every transfer, so
        /// GetCopyProgress and StopLocalFileCacheTask act on the same client that runs the copies.
        /// </summary>
        private CopyFileClient _copyClient;
        public bool isOver = false;
        public LocalFileCacheMgr()
        {
            _copyClient = new CopyFileClient();
        }
        /// <summary>
        /// Forwards each tick to the copy client; in this class the copy client receives Update
        /// calls only through this method.
        /// </summary>
        public void Update()
        {
            _copyClient.Update();
        }
        public void SetFileCacheMgr(IFileCacheMgr cacheMgr)
        {
            _cacheMgr = cacheMgr;
        }
        //资源缓存入库
        public void AddLocalResToCache(string taskID, List<BasicModel> listRes, LocalResourcesInfoAddFinishs finish,bool getDuplicate)
        {
            // Hashing runs on a worker thread, and this callback is posted back through
            // MainThreadTaskManager, so the list building below runs on the main thread.
            // dicHasFiles holds sources whose hash already maps to an existing cached file and
            // goes straight into the result; dicTaskFiles holds sources that still need copying,
            // with repeats kept and flagged m_bDuplicate only when getDuplicate is true.
            CheckResFeatureCode(listRes, (List<LocalResInfo> dicHasFiles, List<LocalResInfo> dicTaskFiles, string errMsg) => {
                List<LocalResInfo> dicFiles = new List<LocalResInfo>();
                List<LocalResInfo> duplicateFiles = new List<LocalResInfo>();
                dicFiles.AddRange(dicHasFiles);
                // Nothing new to copy: the already cached entries and any hashing errors are
                // reported at once, without starting a copy task.
                if (dicTaskFiles.Count == 0)
                {
                    finish(dicFiles, errMsg);
                    return;
                }
                List<CopyFileResult> listResult = new List<CopyFileResult>();
                for (int i = 0; i < dicTaskFiles.Count; i++)
                {
                    // The new GUID serves both as the cache file name and as the resource ID saved
                    // to the database for this copy.
                    string guid = System.Guid.NewGuid().ToString();      //生成一个唯一的guid
                    string fileCachePath = _cacheMgr.GetCacheDir(CachePath.LocalFile) + guid;
                    // Only a file source gets an extension appended, taken from GetExtensionName
                    // on its path; a folder source keeps the bare GUID as its cache name.
                    if (File.Exists(dicTaskFiles[i].m_SourceResPath))
                    {
                        fileCachePath += dicTaskFiles[i].m_SourceResPath.GetExtensionName();
                    }
                    // Duplicates are never copied; after the copy they are matched to a copied
                    // file by MD5 and reuse its GUID and cached path.
                    if (dicTaskFiles[i].m_bDuplicate)     //判断是否是重复文件，需要单独处理
                    {
                        duplicateFiles.Add(dicTaskFiles[i]);
                    }
                    else                             //非重复文件
                    {
                        BasicModel res = new BasicModel(dicTaskFiles[i]);
                        res.FilePath = dicTaskFiles[i].m_SourceResPath;
                        // The MD5 from hashing travels with the copy job, so the completion
                        // handler can store it in the database and match duplicates against it.
                        CopyFileResult copyRes = new CopyFileResult(res, fileCachePath, dicTaskFiles[i].m_md5);
                        copyRes._GUID = guid;
                        listResult.Add(copyRes);
                    }
                }
                _copyClient.StartCopyResources(taskID, listResult, copyResult => {
                    // On a copy error the call reports an empty list, so entries already found in
                    // the cache are not returned either.
                    if (!string.IsNullOrEmpty(copyResult._errMsg))
                    {
                        List<LocalResInfo> listVec = new List<LocalResInfo>();
                        finish(listVec, copyResult._errMsg + errMsg);
                        return;
                    }
                    for (int i = 0; i < copyResult._listResult.Count; i++)
                    {
                        string filePath = "cache/localfile/" + Path.GetFileName(copyResult._listResult[i]._DestResPath);
                        string md5 = copyResult._listResult[i]._M5DCode;
                        string guid = copyResult._listResult[i]._GUID;

                        LocalResInfo reply = new LocalResInfo(copyResult._listResult[i]._SourceRes);
                        reply.m_ResourceId = guid;
                        reply.m_filePath = _cacheMgr.GetDataPath() + filePath;
                        // Saved with an empty version and true as the last argument, the slot that
                        // ImportResCacheInfor fills from m_IsLocal; on export and re-import such
                        // rows are therefore routed to the LocalFile folder.
                        _cacheMgr.SaveFileCache(taskID, guid, filePath, copyResult._listResult[i]._SourceRes.Lod,
                            copyResult._listResult[i]._SourceRes.resStyle, copyResult._listResult[i]._SourceRes.Category, copyResult._listResult[i]._SourceRes.Platform,
                            "", md5, true);
                        dicFiles.Add(reply);
                        //相同文件对应的 guid
                        for (int j = 0; j < duplicateFiles.Count; j++)
                        {
                            // Each duplicate with this MD5 gets its own entry that shares the GUID
                            // and cached file but keeps its own source path. Example: two inputs
                            // with identical content give one copy and two result entries with the
                            // same GUID.
                            if (duplicateFiles[j].m_md5 == md5)
                            {
                                LocalResInfo duplicateReply = new LocalResInfo(copyResult._listResult[i]._SourceRes);
                                duplicateReply.m_ResourceId = guid;
                                duplicateReply.m_filePath = _cacheMgr.GetDataPath() + filePath;
                                duplicateReply.m_SourceResPath = duplicateFiles[j].m_SourceResPath;
                                dicFiles.Add(duplicateReply);
                            }
                        }
                        // finish is posted to the main thread once, after the last copied result
                        // has been handled, so it receives the complete dicFiles list.
                        if (i == copyResult._listResult.Count - 1)
                        {
                            MainThreadTaskManager.Instance.AddTask(() => {
                                finish(dicFiles, copyResult._errMsg + errMsg);
                            });
                        }
                    }
                }, true);
            }, getDuplicate);
        }
        //导出资源缓存
        public void ExportResCache(string taskID, List<BasicModel> listGuid, string destPath, ExportCacheFinishs finish, bool IsAccurate)
        {
            // Only the last invalid GUID's message is kept. It is logged but not returned, because
            // errMsg is overwritten below.
            string errMsg = "";
            List<BasicModel> listResIDs = new List<BasicModel>();
            // Models whose ResourceId is not a GUID are skipped with a warning, and the rest keep
            // their input order.
            for (int i = 0; i < listGuid.Count; i++)
            {
                if (!IsGuid(listGuid[i].ResourceId))
                {
                    errMsg = listGuid[i].ResourceId + " 是非法的 GUID 格式  ";
                    MyDebug.Log(errMsg, LogType.Warning);
                    continue;
                }
                listResIDs.Add(listGuid[i]);
            }
            // The call stops before touching the cache when every ID was rejected, which includes
            // an empty input list.
            if (listResIDs.Count == 0)
            {
                finish(null, "全是无效的GUID");
                return;
            }

            // The XML description is written before any file is copied; if no record is found or
            // writing fails, finish gets null and nothing is copied.
            errMsg = ExportResCacheInfor(listResIDs, destPath, IsAccurate);
            if (!string.IsNullOrEmpty(errMsg))
            {
                finish(null, errMsg);
                return;
            }

            List<CopyFileResult> listResult = new List<CopyFileResult>();
            for (int i = 0; i < listResIDs.Count; i++)
            {
                // Accurate mode resolves a single cached path from category, platform, LOD, style
                // and the model's ExactMatch flag; an ID that resolves to nothing is skipped with
                // a warning.
                if (IsAccurate)
                {
                    string filePath = _cacheMgr.GetFilePathByResourceId(listResIDs[i].ResourceId,listResIDs[i].Category, listResIDs[i].Platform, "",listResIDs[i].Lod,listResIDs[i].resStyle,listResIDs[i].ExactMatch);
                    if (string.IsNullOrEmpty(filePath))
                    {
                        string err = string.Format("[{0}] 不在缓存数据库中(或者不是File文件)，无法获取到对应数据",listResIDs[i].ResourceId);
                        MyDebug.Log(err, LogType.Warning);
                        continue;
                    }
                    BasicModel res = new BasicModel(filePath, listResIDs[i].Lod, listResIDs[i].resStyle, "");
                    res.ResourceId = listResIDs[i].ResourceId;
                    // The caller's model is updated in place with the cached source path.
                    listResIDs[i].FilePath = filePath;
                    // destPath is joined by plain concatenation, so it must end with a directory
                    // separator: with destPath out/ and cached file x.png, the copy goes to
                    // out/x.png.
                    string destFilePath = destPath + Path.GetFileName(filePath);
                    CopyFileResult copyRes = new CopyFileResult(res, destFilePath, "");
                    listResult.Add(copyRes);
                }
                else
                {
                    // Fuzzy mode queues one copy job for every cached path recorded under the ID.
                    List<string> filePaths = _cacheMgr.GetFilePathsByResourceId(listResIDs[i].ResourceId);
                    for (int j = 0; j < filePaths.Count; j++)
                    {
                        string filePath = filePaths[j];
                        if (string.IsNullOrEmpty(filePath))
                        {
                            errMsg = listResIDs[i].ResourceId + " 没有找到对应的资源文件;  ";
                            Debug.LogError(errMsg);
                            continue;
                        }
                        BasicModel res = new BasicModel(filePath, listResIDs[i].Lod, listResIDs[i].resStyle, "");
                        res.ResourceId = listResIDs[i].ResourceId;
                        listResIDs[i].FilePath = filePath;
                        string destFilePath = destPath + Path.GetFileName(filePath);
                        CopyFileResult copyRes = new CopyFileResult(res, destFilePath, "");
                        listResult.Add(copyRes);
                    }
                }
            }
            // When every lookup failed, finish gets null rather than an empty list.
            if (listResult.Count == 0)
            {
                finish(null, "传入的资源信息全部都有问题");
                return;
            }
            
            // Each returned model is the copy job's source model with FilePath switched to the
            // exported location; any copy error is passed alongside the list instead of replacing
            // it.
            _copyClient.StartCopyResources(taskID,listResult, copyResult => {
                List<BasicModel> listDestRes = new List<BasicModel>();
                for (int i = 0; i < copyResult._listResult.Count; i++)
                {
                    BasicModel save = copyResult._listResult[i]._SourceRes;
                    save.FilePath = copyResult._listResult[i]._DestResPath;
                    save.ResourceId = copyResult._listResult[i]._SourceRes.ResourceId;
                    listDestRes.Add(save);
                }
                finish(listDestRes, copyResult._errMsg);
            },true);
        }
        /// <summary>
        /// 导入资源缓存
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="sourcePath"></param>
        /// <param name="finish"></param>
        /// <param name="bCover"></param>
        public void ImportResCache(string taskID, string sourcePath, ImportCacheFinish finish, bool bCover = true)
        {
            // Flow: read the records from the XML at sourcePath, copy each listed file from
            // sourcePath into the cache, then register the records in the database.
            string errMsg = "";
            List<ResCacheData> listResCache = new List<ResCacheData>();
            // A read error is reported before anything is copied.
            errMsg = GetCacheDataFormFile(sourcePath, out listResCache);
            if (!string.IsNullOrEmpty(errMsg))
            {
                finish(null, errMsg);
                return;
            }
            // An XML description with no records ends the call with null and a warning.
            if (listResCache.Count == 0)
            {
                errMsg = "无资源导入";
                MyDebug.Log(errMsg, LogType.Warning);
                finish(null, errMsg);
                return;
            }
            // Each record's file is looked up in sourcePath by file name and routed by m_IsLocal
            // to the LocalFile or File cache folder.
            List<CopyFileResult> copyFileResults = GetFilePathToCachePath(listResCache, sourcePath);
            // bCover is handed to the copy client unchanged.
            _copyClient.StartCopyResources(taskID, copyFileResults, copyResult => {
                if (!string.IsNullOrEmpty(copyResult._errMsg))
                {
                    finish(null, copyResult._errMsg);
                    return;
                }
                // Database rows are written only after the copy reports no error, so a failed copy
                // leaves the database as it was; records keep their exported resource IDs rather
                // than getting new GUIDs.
                ImportResCacheInfor(listResCache);
                List<string> listResID = new List<string>();
                for (int i = 0; i < listResCache.Count; i++)
                {
                    listResID.Add(listResCache[i].m_ResID);
                }
                // errMsg is still the empty string left by the successful read at this point.
                finish(listResID, errMsg);
            },bCover);
           
        }

        /// <summary>
        /// 指定导入资源
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="sourcePath"></param>
        /// <param name="listResID"></param>
        /// <param name="finish"></param>
        /// <param name="bCover"></param>
        /// <param name="bAccurate"></param>
        public void ImportAppointedResCache(string taskID, string sourcePath, List<BasicModel> listResID, ImportResFinish finish,bool bCover,bool bAccurate)
        {         
            // Same flow as ImportResCache, except that only the records matching the requested
            // models are copied and registered.
            string errMsg = "";
            List<ResCacheData> listRes = new List<ResCacheData>();
            errMsg = GetCacheDataFormFile(sourcePath, out listRes);
            if (!string.IsNullOrEmpty(errMsg))
            {
                finish?.Invoke(null, errMsg);
                return;
            }
            // bAccurate chooses ResCacheData.ExactMatch (ID, style, LOD and category) or
            // FuzzyMatch (ID alone).
            List<ResCacheData> listAppointedRes = FindAppointedRes(listRes, listResID, bAccurate);
            if (listAppointedRes.Count == 0)
            {
                errMsg = "传入的GUID在xml中都无记录";
                finish?.Invoke(null, errMsg);
                return;
            }
            List<CopyFileResult> copyFileResults = GetFilePathToCachePath(listAppointedRes, sourcePath);         
            _copyClient.StartCopyResources(taskID, copyFileResults, copyResult =>
            {
                if (!string.IsNullOrEmpty(copyResult._errMsg))
                {
                    finish(null, copyResult._errMsg);
                    return;
                }
                ImportResCacheInfor(listAppointedRes);
                List<BasicModel> res = new List<BasicModel>();
                for (int i = 0; i < listAppointedRes.Count; i++)
                {
                    // Returned models are rebuilt from the XML text; unknown LOD text becomes LOD0
                    // and unknown style text becomes ResStyle.NONE.
                    BasicModel model = new BasicModel(listAppointedRes[i].m_ResID, ConversionString.GetLodValue(listAppointedRes[i].m_LodValue), ConversionString.GetStyleValue(listAppointedRes[i].m_Style), listAppointedRes[i].m_Category);
                    // m_FilePath is stored relative to the data path, so the absolute path is
                    // GetDataPath() followed by that value.
                    model.FilePath = _cacheMgr.GetDataPath() + listAppointedRes[i].m_FilePath;
                    res.Add(model);
                }
                finish(res, errMsg);
                    
            }, bCover);
        }

        //获得拷贝或导出进度
        public float GetCopyProgress(string taskID)
        {
            // Progress is looked up by the same task ID that was passed to the transfer methods.
            return _copyClient.GetCopyProgress(taskID);
        }

        public void StopLocalFileCacheTask()
        {
            // No task ID is passed, so the stop is not limited to a single task.
            _copyClient.StopCopyTask();
        }
        //清理本地资源目录 和数据库
        public void ClearLocalFileDir()
        {
            // The whole LocalFile folder is deleted recursively and then recreated empty, so later
            // copies still have a target folder; only after that are the database entries cleared.
            string localFileDir = _cacheMgr.GetCacheDir(CachePath.LocalFile);
            DirectoryInfo di = new DirectoryInfo(localFileDir);
            if (di.Exists)
            {
                di.Delete(true);
            }
            if (!Directory.Exists(localFileDir))
            {
                Directory.CreateDirectory(localFileDir);
            }
            _cacheMgr.ClearLocalFileCache();
        }
        //清理数据库
        public void CleanLocalFileDB()
        {
            // Copy tasks are stopped before the database entries are cleared; unlike
            // ClearLocalFileDir, this leaves the cached files on disk.
            _copyClient.StopCopyTask();
            _cacheMgr.ClearLocalFileCache();
        }
        //GetmMD5
        public string GetResMD5(string resID)
        {
            // An ID that is not a GUID returns an empty string without querying the cache.
            if (!IsGuid(resID))
            {
                MyDebug.Log("不是正确的GUID格式，无法获取到对应的MD5", LogType.Warning);
                return "";
            }
            return _cacheMgr.GetMd5CodeByResourceId(resID);
        }
        //是否路径错误
       public string CheckResPath(string resPath)
        {
            // Returns an empty string for an existing file or folder and the logged error text
            // otherwise, so an empty result means the path exists.
            if (File.Exists(resPath))
            {
                return "";
            }
            else if (Directory.Exists(resPath))
            {
                return "";
            }
            else
            {
                string err = string.Format("非法的路径： [{0}]", resPath);
                MyDebug.Log(err, LogType.Error);
                return err;
            }
        }
        //缓存数据 导出
        string ExportResCacheInfor(List<BasicModel> listResID, string destPath,bool IsAccurate)
        {
            // An empty record list yields a fixed message and no XML is written; otherwise the
            // writer's message is returned, which ExportResCache treats as success when it is
            // empty.
            string errMsg = "";
            List<ResCacheData> listResCacheDatas = GetResCacheDatas(listResID, IsAccurate);
            ResCacheXmlParse resCacheXmlParse = new ResCacheXmlParse();
            if (listResCacheDatas.Count == 0)
            {
                errMsg = "都没有找到需要导出的GUID";
            }
            else
            {
                errMsg = resCacheXmlParse.WriteResCacheToXML(destPath, listResCacheDatas);
            }
            return errMsg;
        }
        //文件中得数据
        string  GetCacheDataFormFile(string srcPath, out List<ResCacheData> listResCache)
        {
            // Returns the reader's error text, and callers treat any non-empty text as failure.
            listResCache = new List<ResCacheData>();
            ResCacheXmlParse resCacheXmlParse = new ResCacheXmlParse();
            return resCacheXmlParse.ReadResCacheFromXML(srcPath, out listResCache);
        }
        //缓存数据写缓存db
        void ImportResCacheInfor(List<ResCacheData> listResCache)
        {
            // Writes one database row per record using the record's own task ID, resource ID and
            // relative path; LOD and style text is converted back to enums, with unknown values
            // becoming LOD0 and NONE.
            for (int i = 0; i < listResCache.Count; i++)
            {
                ResCacheData cacheData = listResCache[i];
                _cacheMgr.SaveFileCache(cacheData.m_TaskID, cacheData.m_ResID, 
                    cacheData.m_FilePath, ConversionString.GetLodValue(cacheData.m_LodValue),
                    ConversionString.GetStyleValue(cacheData.m_Style.ToLower()), 
                    cacheData.m_Category, cacheData.m_Platform,
                    cacheData.m_Version, cacheData.m_MD5, cacheData.m_IsLocal);
            }
        }
        //根据GUID查找缓存库中的资源
        //1 精确 guid+category+Platform+Version+Lod
        private List<ResCacheData> GetResCacheDatas(List<BasicModel> listGuids, bool IsAccurate)
        {
            // Accurate mode yields at most one record per model, while fuzzy mode yields every
            // cached record for the ID, so one model can expand to several records.
            List<ResCacheData> listResCacheDatas = new List<ResCacheData>();
            for (int i = 0; i < listGuids.Count; i++)
            {
                //精准查找
                if (IsAccurate)
                {
                    ResCacheData resCacheData = new ResCacheData();
                    FileCacheData fileCacheData = _cacheMgr.FindFileCacheByResourceId(listGuids[i].ResourceId,
                         listGuids[i].Category, listGuids[i].Platform, "", listGuids[i].Lod,listGuids[i].resStyle,listGuids[i].ExactMatch);
                    if (fileCacheData == null)
                    {
                        string err = string.Format("[{0}] 不在缓存数据库中(或者不是File文件)，无法获取到对应数据", listGuids[i].ResourceId);
                        MyDebug.Log(err, LogType.Warning);
                        continue;
                    }
                    // m_TaskID takes the database row Id, and ImportResCacheInfor later passes
                    // that value as the task ID when saving.
                    resCacheData.m_TaskID = fileCacheData.Id;
                    resCacheData.m_ResID = fileCacheData.ResourceId;
                    resCacheData.m_LodValue = fileCacheData.LodValue;
                    resCacheData.m_Category = fileCacheData.Category;
                    resCacheData.m_Platform = fileCacheData.Platform;
                    resCacheData.m_FilePath = fileCacheData.FilePath;
                    resCacheData.m_Version = fileCacheData.Version;
                    resCacheData.m_CreateTime = fileCacheData.CreateTime;
                    resCacheData.m_MD5 = fileCacheData.Md5Code;
                    resCacheData.m_IsLocal = fileCacheData.IsLocal;
                    resCacheData.m_IsLogo = fileCacheData.IsLogo;
                    resCacheData.m_Style = fileCacheData.StyleValue;
                    listResCacheDatas.Add(resCacheData);
                
                }
                else
                {
                    //模糊查找
                    List<FileCacheData> listFileCache = _cacheMgr.FindFileCachesByResourceId(listGuids[i].ResourceId);
                    // IDs missing from the cache are logged and skipped, so the result can be
                    // shorter than the input or empty.
                    if (listFileCache.Count ==0)
                    {
                        string err = string.Format("[{0}] 不在缓存数据库中，无法获取到对应数据", listGuids[i].ResourceId);
                        MyDebug.Log(err, LogType.Warning);
                        continue;
                    }
                    for (int j = 0; j < listFileCache.Count; j++)
                    {
                        FileCacheData fileCacheData  = listFileCache[j];
                        ResCacheData resCacheData = new ResCacheData();
                        resCacheData.m_TaskID = fileCacheData.Id;
                        resCacheData.m_ResID = fileCacheData.ResourceId;
                        resCacheData.m_LodValue = fileCacheData.LodValue;
                        resCacheData.m_Category = fileCacheData.Category;
                        resCacheData.m_Platform = fileCacheData.Platform;
                        resCacheData.m_FilePath = fileCacheData.FilePath;
                        resCacheData.m_Version = fileCacheData.Version;
                        resCacheData.m_CreateTime = fileCacheData.CreateTime;
                        resCacheData.m_MD5 = fileCacheData.Md5Code;
                        resCacheData.m_IsLocal = fileCacheData.IsLocal;
                        resCacheData.m_IsLogo = fileCacheData.IsLogo;
                        resCacheData.m_Style = fileCacheData.StyleValue;
                        listResCacheDatas.Add(resCacheData);
                    }
                }
            }
            return listResCacheDatas;
        }

        //判断是否是guid 的格式
        private bool IsGuid(string str)
        {
            // Only the hyphenated 8-4-4-4-12 hex form is accepted, in either letter case; braces,
            // missing hyphens, null and empty text fail.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            Match isMatch = Regex.Match(str, @"^[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}$", RegexOptions.IgnoreCase);
            return isMatch.Success;
        }

        //返回文件名
        private string GetFileNameFromCacheData(string cacheFilePath)
        {
            // Only the last path segment is kept, so records from different cache folders that
            // share a file name map to the same source file.
            return Path.GetFileName(cacheFilePath);
        }
        //在路径中查找 文件
        private string GetFilePathFromPath(string dirPath,string fileName)
        {
            // dirPath is joined by concatenation and must end with a separator; an existing file
            // or folder returns the joined path, and anything else returns an empty string.
            string filePath = dirPath + fileName;
            if(File.Exists(filePath))
            {
                return filePath;
            }
            else if(Directory.Exists(filePath))
            {
                return filePath;
            }
            return "";
        }
        /// <summary>
        /// 得到文件数据 文件名 和本地路径 对应起来
        /// </summary>
        /// <param name="listResCache"></param>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        List<CopyFileResult> GetFilePathToCachePath(List<ResCacheData> listResCache, string dirPath)
        {
            List<CopyFileResult> listCopyFile = new List<CopyFileResult>();
            List<string> localFiles = new List<string>();
            List<string> fileFiles = new List<string>();
            for (int i = 0; i < listResCache.Count; i++)
            {
                string fileName = GetFileNameFromCacheData(listResCache[i].m_FilePath);
                string sourceFilePath = GetFilePathFromPath(dirPath, fileName);
                // A missing source only produces a warning; the job is still added, with an empty
                // source path when nothing was found.
                if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(sourceFilePath))
                {
                    MyDebug.Log("文件不存在 " + sourceFilePath, LogType.Warning);
                }
                string destFilePath = "";
                // m_IsLocal selects the LocalFile cache folder, and any other record goes to the
                // File cache folder; the file keeps its exported name.
                if (listResCache[i].m_IsLocal)
                {
                    destFilePath = _cacheMgr.GetCacheDir(CachePath.LocalFile) + fileName;
                    localFiles.Add(sourceFilePath);
                }
                else
                {
                    destFilePath = _cacheMgr.GetCacheDir(CachePath.File) + fileName;
                    fileFiles.Add(sourceFilePath);
                }
                BasicModel model = new BasicModel(sourceFilePath, ConversionString.GetLodValue(listResCache[i].m_LodValue), ConversionString.GetStyleValue(listResCache[i].m_Style), "");
                CopyFileResult fileResult = new CopyFileResult(model, destFilePath, listResCache[i].m_MD5);
                // The record's resource ID travels with the job as _GUID.
                fileResult._GUID = listResCache[i].m_ResID;
                listCopyFile.Add(fileResult);
            }
            return listCopyFile;
        }
        
        #region 计算 md5
        //检查是否做出修改
        void TCheckResFeatureCode(object obj)
        {
            // Runs on the worker thread started by CheckResFeatureCode; an argument that is not a
            // ThreadParam ends the thread without any callback.
            ThreadParam param = obj as ThreadParam;
            if (param == null) return;
            List<LocalResInfo> dicHasFils = new List<LocalResInfo>();
            List<LocalResInfo> dicTaskFiles = new List<LocalResInfo>();
            string errorMessage = "";
            
            for (int i = 0; i < param._listFiles.Count; i++)
            {
                // A source that is neither a file nor a folder, or that fails to hash, is added to
                // errorMessage and left out of both lists.
                string resMd5 = GetResFeatureCode(param._listFiles[i].FilePath);
                if (String.IsNullOrEmpty(resMd5))
                {
                    errorMessage += param._listFiles[i] + " 计算资源特征码错误!!!";
                    MyDebug.Log(param._listFiles[i] + " 计算资源特征码错误!!!", LogType.Warning);
                    continue;
                }
                string filePath = "";
                // Looks for an existing resource with this hash, and filePath is filled by that
                // cache lookup.
                string resGuid = _cacheMgr.GetResourceIdByMd5Code(resMd5, param._listFiles[i].FilePath,out filePath);
                LocalResInfo resInfo = new LocalResInfo(param._listFiles[i]);
                resInfo.m_ResourceId = resGuid;
                resInfo.m_md5 = resMd5;
                resInfo.m_filePath = param._listFiles[i].FilePath;
                //用于上传缓存 查找缓存的文件路径是否存在
                if (!string.IsNullOrEmpty(resGuid) && !string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    // Reached only when the hash maps to a cached file that still exists; a row
                    // whose file is gone falls through and is queued for copying again.
                    resInfo.m_filePath = filePath;
                    dicHasFils.Add(resInfo);
                    continue;
                }
                bool bhas = false;
                // Each source is compared, using LocalResInfo.Equal, against the sources already
                // queued in this pass.
                for (int j = 0; j < dicTaskFiles.Count; j++)
                {
                    bhas = dicTaskFiles[j].Equal(resInfo);
                    if (bhas)
                    {
                        break;
                    }
                }             
                // With _bDuplicate a repeat is kept but flagged, so AddLocalResToCache can attach
                // it to the copy of its first occurrence; without it the repeat is dropped.
                if (param._bDuplicate)     //需要包含重复数据
                {
                    if (!bhas)
                    {
                        dicTaskFiles.Add(resInfo);
                    }
                    else
                    {
                        resInfo.m_bDuplicate = true;
                        dicTaskFiles.Add(resInfo);
                    }
                }
                else   //不需要包含重复的数据
                {
                    if (!bhas)
                    {
                        dicTaskFiles.Add(resInfo);
                    }
                }
            }
            // Both lists and the accumulated errors are delivered on the main thread through
            // MainThreadTaskManager.
            MainThreadTaskManager.Instance.AddTask(() => {
                param._finish(dicHasFils, dicTaskFiles, errorMessage);
            });
        }

        //从文件中得到MD5值
        string GetMD5HashCode(string filePath)
        {
            // Any exception while opening or hashing, such as a missing file or denied access, is
            // logged and becomes an empty string, which callers read as a hashing failure.
            string HashMD5 = "";
            try
            {
                //打开文件
                using FileStream file = new FileStream(filePath, System.IO.FileMode.Open, FileAccess.Read);
                using System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                //计算md5值，并返回byte[]
                byte[] result = md5.ComputeHash(file);
                //使用系统转换功能把result进行转换为MD5标准字符串
                file.Close();
                // Each of the 16 digest bytes becomes two lowercase hex digits, giving a
                // 32-character string; byte 0x0A becomes 0a.
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < result.Length; i++)
                {
                    sb.Append(result[i].ToString("x2"));
                }
                HashMD5 = sb.ToString();
            }
            catch (System.Exception ex)
            {
                MyDebug.Log("GetMD5HashFromFile() fail,error:" + ex.Message, LogType.Warning);
                HashMD5 = "";
            }
            return HashMD5;
        }
        //创建线程计算特征码
        void CheckResFeatureCode(List<BasicModel> listRes, GetCheckedFilesFinish finish,bool getDuplicate)
        {
            // Hashing runs on a new background thread so the caller is not blocked; a background
            // thread does not keep the process alive, and finish runs only after the thread posts
            // back to the main thread.
            ThreadParam param = new ThreadParam(listRes, finish, getDuplicate);
            Thread th = new Thread(TCheckResFeatureCode);
            th.IsBackground = true;
            th.Name = "CheckResFeatureCode";
            th.Start(param);
        }
        // 计算资源特征值
        string GetResFeatureCode(string resPath)
        {
            // Files get an MD5 hex digest and folders get a size-plus-count code containing a plus
            // sign, so the two formats cannot be mistaken for each other; a missing path yields an
            // empty string.
            string feaCode = "";
            if (File.Exists(resPath))
            {
                feaCode = GetMD5HashCode(resPath);
            }
            else if (Directory.Exists(resPath))
            {
                feaCode = GetDirCode(resPath);
            }
            else
            {
                MyDebug.Log(resPath + "  错误的资源", LogType.Warning);
            }
            return feaCode;
        }
        //目录中得文件大小
        private long GetDirectoryLength(string path)
        {
            // Sums file lengths recursively through all subfolders, and a missing path counts as
            // 0.
            if (!Directory.Exists(path))
                return 0;
            long size = 0;
            DirectoryInfo di = new DirectoryInfo(path);
            foreach (FileInfo fi in di.GetFiles())
            {
                size += fi.Length;
            }
            DirectoryInfo[] dis = di.GetDirectories();
            if (dis.Length > 0)
            {
                for (int i = 0; i < dis.Length; i++)
                {
                    size += GetDirectoryLength(dis[i].FullName);
                }
            }
            return size;
        }
        //目录中得文件个数
        private int GetFilesCount(string dirPath)
        {
            // This method has no existence check; it is reached only through GetDirCode after
            // GetResFeatureCode has confirmed that the folder exists.
            DirectoryInfo di = new DirectoryInfo(dirPath);
            int fileCount = 0;
            fileCount += di.GetFiles().Length;
            foreach (DirectoryInfo item in di.GetDirectories())
            {
                fileCount += GetFilesCount(item.ToString());
            }
            return fileCount;
        }
        //得到文件夹的特征
        private string GetDirCode(string dirPath)
        {
            // The folder code is the total byte count, a plus sign and the file count: 3 files
            // totalling 1200 bytes give "1200+3". A content change that keeps both numbers the
            // same therefore gives the same code.
            long fileSize = GetDirectoryLength(dirPath);
            int fileCount = GetFilesCount(dirPath);
            return fileSize.ToString() + "+" + fileCount;
        }
        //查找制定资源
        private List<ResCacheData> FindAppointedRes(List<ResCacheData> listResCache, List<BasicModel> listResID, bool bAccurate)
        {
            // Every record is tested against every requested model, so the result follows the XML
            // record order, and a record is added once for each model it matches.
            List<ResCacheData> listAppointedRes = new List<ResCacheData>();
            for (int i = 0; i < listResCache.Count; i++)
            {
                ResCacheData data = listResCache[i];
                for (int j = 0; j < listResID.Count; j++)
                {
                    BasicModel res= listResID[j];
                    if (bAccurate)
                    {
                        if (data.ExactMatch(res))
                        {
                            listAppointedRes.Add(data);
                        }
                    }
                    else
                    {
                        if (data.FuzzyMatch(res))
                        {
                            listAppointedRes.Add(data);
                        }
                    }
                }
            }
            return listAppointedRes;
        }
        #endregion
    }
    /// <summary>
    /// Converts LOD and style text read from cache records back into enum values.
    /// </summary>
    public class ConversionString
    {
        public static LODValue GetLodValue(string lodValue)
        {
            // Only the exact enum name matches, case-sensitively; anything else, including null,
            // falls back to LOD0, so IsLodValue is needed to tell a real LOD0 from an unknown
            // value.
            if (lodValue == LODValue.LOD0.ToString())
            {
                return LODValue.LOD0;
            }
            else if (lodValue == LODValue.LOD1.ToString())
            {
                return LODValue.LOD1;
            }
            else if (lodValue == LODValue.LOD2.ToString())
            {
                return LODValue.LOD2;
            }
            else if (lodValue == LODValue.LOD3.ToString())
            {
                return LODValue.LOD3;
            }
            else if (lodValue == LODValue.LOD4.ToString())
            {
                return LODValue.LOD4;
            }
            return LODValue.LOD0;
        }
        /// <summary>
        /// True only for the five names LOD0 to LOD4, in exact case.
        /// </summary>
        public static bool IsLodValue(string lodValue)
        {
            if (lodValue == LODValue.LOD0.ToString())
            {
                return true;
            }
            else if (lodValue == LODValue.LOD1.ToString())
            {
                return true;
            }
            else if (lodValue == LODValue.LOD2.ToString())
            {
                return true;
            }
            else if (lodValue == LODValue.LOD3.ToString())
            {
                return true;
            }
            else if (lodValue == LODValue.LOD4.ToString())
            {
                return true;
            }
            return false;
        }
        public static ResStyle GetStyleValue(string styleValue)
        {
            // Lowercasing makes the match case-insensitive, so Realistic and REALISTIC both map to
            // ResStyle.Realistic; null input throws on ToLower, and unknown names map to
            // ResStyle.NONE.
            styleValue = styleValue.ToLower();
            switch (styleValue)
            {
                case "twiceelement":
                    return ResStyle.TwiceElement;
                case "pixar":
                    return ResStyle.Pixar;
                case "inkpaintingstyle":
                    return ResStyle.InkPaintingStyle;
                case "poto":
                    return ResStyle.Poto;
                case "realistic":
                    return ResStyle.Realistic;
                case "realistic2019":
                    return ResStyle.Realistic2019;
                case "caricature":
                    return ResStyle.Caricature;
                case "watercolour":
                    return ResStyle.WaterColour;
                case "oilpainting":
                    return ResStyle.OilPainting;
                case "sketch":
                    return ResStyle.Sketch;
                case "blackandwhiteprints":
                    return ResStyle.BlackAndWhitePrints;
                case "inkpainting":
                    return ResStyle.Inkpainting;
                case "americannostalgia":
                    return ResStyle.AmericanNostalgia;
                case "qhanddrawn":
                    return ResStyle.QHandDrawn;
                case "realisticlod0":
                    return ResStyle.RealisticLOD0;
                case "newtwiceelement":
                    return ResStyle.NewTwiceElement;
                case "newpixar":
                    return ResStyle.NewPixar;
                default:
                    return ResStyle.NONE;
            }
        }
    }
}

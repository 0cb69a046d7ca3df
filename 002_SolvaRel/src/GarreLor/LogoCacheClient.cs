/*
 * Keeps the logo cache index as an in-memory list of LogoCacheData mirrored in a SqlClient table.
 * Init loads the rows and drops entries whose file is gone, lookups scan the list, and changes
 * update the list and send SQL through DoCommandAsync. Each entry stores the logo model's type,
 * camera position, size and image size as enum names, and FindLogoCacheByModel needs all five to
 * match. Apart from CleanLogoDB, updates and deletes select database rows by id alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ObnoBex;

namespace GarreLor
{
    internal class LogoCacheClient
    {
        bool isInit = false;
        string DataPath;
        string DbName;
        /// <summary>
        /// Source for every lookup; loads replace this list object rather than refilling it.
        /// </summary>
        List<LogoCacheData> logoCacheAllDatas = new List<LogoCacheData>();
        // One mutex for the client, so adds and updates on different threads wait on each other.
        readonly Mutex cacheMutex = new Mutex(false);

        #region 初始化
        //如果没有传入路径和名称，则使用默认
        public void Init(string dataPath, string dbName = "")
        {
            // Only the first call runs; SetInit reloads with a new path at any time.
            if (!isInit)
            {
                DataPath = dataPath;
                LoadAllLogoCache();
                CheckCache();
                isInit = true;
            }
        }
        public void SetInit(string dataPath, string dbName)
        {
            DataPath = dataPath;
            LoadAllLogoCache();
            CheckCache();
        }
        #endregion 初始化

        private static string EscapeSql(string value)
        {
            // Doubles each single quote so it stays inside the SQL string literal; null passes
            // through unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

        //缓存变化后更新缓存
        public void AddFileCache(string Id, string version, string logoPath, LogoModel addModel)
        {
            LogoCacheData Cachedata = new LogoCacheData();
            Cachedata.Id = Id;
            Cachedata.Version = version;
            Cachedata.ResourceId = addModel.ResourceID;
            // Model values are stored as enum names, the form FindLogoCacheByModel compares
            // against.
            Cachedata.LogoType = addModel.MultiLogoType.ToString();
            Cachedata.CameraPos = addModel.CameraPosition.ToString();
            Cachedata.LodValue = addModel.SizeValue.ToString();
            Cachedata.ImageSizeValue = addModel.ImageSizeValue.ToString();
            Cachedata.LogoPath = logoPath;
            Cachedata.CreateTime = DateTime.Now;

            Mutex mut = cacheMutex;
            {
                try
                {
                    // Add and insert happen under the mutex; on an exception the entry is removed
                    // again and the exception rethrown.
                    mut.WaitOne();
                    logoCacheAllDatas.Add(Cachedata);
                    SqlClient.Instance.Insert(Cachedata).DoCommandAsync();
                }
                catch (System.Exception ex)
                {
                    logoCacheAllDatas.Remove(Cachedata);
                    throw ex;
                }
                finally
                {
                    mut.ReleaseMutex();
                }
            }
        }

        public void UpdateCache(string id, string filePath, string version)
        {

            // Every in-memory entry with this id changes, whatever its logo type or size, matching
            // the id-only database update below.
            for (int i = 0; i < logoCacheAllDatas.Count; i++)
            {
                if (logoCacheAllDatas[i].Id == id)
                {
                    logoCacheAllDatas[i].LogoPath = filePath;
                    logoCacheAllDatas[i].Version = version;
                }
            }

            string updateParamStr = string.Format("logo_path='{0}', create_time='{1}', version='{2}'", EscapeSql(filePath), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), EscapeSql(version));
            Mutex mut = cacheMutex;
            {
                try
                {
                    mut.WaitOne();
                    SqlClient.Instance.Update<LogoCacheData>().SetParamValue(updateParamStr).Where("id='" + EscapeSql(id) + "'").DoCommandAsync();
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    mut.ReleaseMutex();
                }
            }
        }

        public void CleanLogoDB()
        {
            // Empties the table and the list.
            SqlClient.Instance.Delete<LogoCacheData>().DoCommandAsync();
            logoCacheAllDatas.Clear();
        }

        public void DelLogoCache(LogoCacheData data)
        {
            if (data != null)
            {
                // Memory loses only this object, but the database deletes every row carrying its
                // id.
                logoCacheAllDatas.Remove(data);
                SqlClient.Instance.Delete<LogoCacheData>().Where("id='" + EscapeSql(data.Id) + "'").DoCommandAsync();
            }
        }

        public void DelLogoDB(string id)
        {
            // Database only; the in-memory list keeps the entry until RefreshCache or a reload.
            SqlClient.Instance.Delete<LogoCacheData>().Where("id='" + EscapeSql(id) + "'").DoCommandAsync();
        }

        public void RefreshCache()
        {
            logoCacheAllDatas.Clear();
            // Rereads without the file-existence check, so rows for missing files can reappear.
            logoCacheAllDatas = SqlClient.Instance.Select().DoRead<LogoCacheData>();
        }

        private void LoadAllLogoCache()
        {
            logoCacheAllDatas.Clear();
            // Created synchronously so the select that follows finds the table.
            SqlClient.Instance.CreateTable<LogoCacheData>().DoCommandSync();
            logoCacheAllDatas = SqlClient.Instance.Select().DoRead<LogoCacheData>();
        }


        public void CheckCache()
        {
            for (int i = 0; i < logoCacheAllDatas.Count; i++)
            {
                string path = DataPath + logoCacheAllDatas[i].LogoPath;
                if (!File.Exists(path) && !Directory.Exists(path))
                {
                    logoCacheAllDatas[i].invalid = true;
                }
            }
            List<LogoCacheData> removeList = new List<LogoCacheData>();
            for (int i = 0; i < logoCacheAllDatas.Count; i++)
            {
                if (logoCacheAllDatas[i].invalid)
                {
                    removeList.Add(logoCacheAllDatas[i]);
                }
            }
            // Invalid ids are joined into one IN list, so ids a and b give "id in ('a','b')" once
            // the trailing comma is trimmed.
            string strids = "";
            for (int i = 0; i < removeList.Count; i++)
            {
                strids += "'" + EscapeSql(removeList[i].Id) + "',";
            }
            SqlClient.Instance.Delete<LogoCacheData>().Where("id in (" + strids.TrimEnd(',') + ")").DoCommandAsync();
            // Only entries whose file or directory was found are kept.
            List<LogoCacheData> realCache = new List<LogoCacheData>();
            for (int i = 0; i < logoCacheAllDatas.Count; i++)
            {
                if (!logoCacheAllDatas[i].invalid)
                {
                    realCache.Add(logoCacheAllDatas[i]);
                }
            }
            logoCacheAllDatas = realCache;
        }

        public string GetDataPath()
        {
            return DataPath;
        }

        /// <summary>
        /// First entry matching resource id, logo type, size, camera position and image size, or
        /// null.
        /// </summary>
        public LogoCacheData FindLogoCacheByModel(LogoModel model)
        {
            LogoCacheData info = null;
            for (int i = 0; i < logoCacheAllDatas.Count; i++)
            {
                if (logoCacheAllDatas[i].ResourceId == model.ResourceID
                    && logoCacheAllDatas[i].LogoType == model.MultiLogoType.ToString()
                    && logoCacheAllDatas[i].LodValue == model.SizeValue.ToString()
                    && logoCacheAllDatas[i].CameraPos == model.CameraPosition.ToString()
                    && logoCacheAllDatas[i].ImageSizeValue == model.ImageSizeValue.ToString())
                {
                    info = logoCacheAllDatas[i];
                    break;
                }
            }
            return info;
        }

        //获取所有本地缓存的logo信息
        public List<LogoCacheData> GetAllCacheDatas()
        {
            // A new list with the same entries; adding or removing in it leaves the cache
            // unchanged.
            return new List<LogoCacheData>(logoCacheAllDatas.ToArray());
        }
    }
}

/*
 * Keeps the file cache index in memory as a list of FileCacheData, mirrored in a table reached
 * through SqlClient.Instance. Init or SetInit creates the table if needed, reads every row, then
 * drops entries whose file or directory no longer exists under DataPath. Lookups scan only the
 * in-memory list and return the first match. Adds, updates and deletes change the list and issue
 * the matching SQL command through DoCommandAsync. Values placed inside hand-built SQL string
 * literals pass through EscapeSql first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ObnoBex;

namespace GarreLor
{
    //缓存数据管理类
    internal partial class FileCacheClient
    {
        bool isInit = false;

        string DataPath;
        string DbName;
        /// <summary>
        /// Source for every lookup; loads replace this list object rather than refilling it, so
        /// only copies from GetAllCacheDatas outlive a reload unchanged.
        /// </summary>
        List<FileCacheData> cacheAllData = new List<FileCacheData>();
        // One mutex for the client, so adds and updates on different threads wait on each other.
        readonly Mutex cacheMutex = new Mutex(false);

        #region 初始化
        //如果没有传入路径和名称，则使用默认
        public void Init(string dataPath, string dbName = "")
        {
            // Later calls do nothing; SetInit reloads with a new path at any time.
            if (!isInit)
            {
                DataPath = dataPath;
                LoadAllCache();
                CheckCache();
                isInit = true;
            }
        }
        public void SetInit(string dataPath, string dbName)
        {
            DataPath = dataPath;
            LoadAllCache();
            CheckCache();
        }
        #endregion 初始化

        /// <summary>
        /// Doubles each single quote so it stays inside the SQL string literal, as "it's" becomes
        /// "it''s"; null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        //添加单条缓存
        public void AddFileCache(string id, string resourceId, LODValue lod, string category, string platform, string filePath, string version, string md5code, bool isLocal, bool isLogo, ResStyle resStyle)
        {
            FileCacheData Cachedata = new FileCacheData();
            Cachedata.LodValue = lod.ToString();
            Cachedata.Id = id;
            Cachedata.StyleValue = resStyle.ToString();
            Cachedata.ResourceId = resourceId;
            Cachedata.Category = category;
            Cachedata.Platform = platform;
            Cachedata.FilePath = filePath;
            Cachedata.Version = version;
            // A new entry starts valid and time-stamped; FilePath is kept relative to DataPath,
            // since CheckCache joins the two.
            Cachedata.CreateTime = DateTime.Now;
            Cachedata.Md5Code = md5code;
            Cachedata.IsLogo = isLogo;
            Cachedata.invalid = false;
            Cachedata.IsLocal = isLocal;
            Mutex mut = cacheMutex;
            {
                try
                {
                    // List and insert change together under the mutex; if either throws, the entry
                    // is taken back out of the list and the exception rethrown.
                    mut.WaitOne();
                    cacheAllData.Add(Cachedata);
                    SqlClient.Instance.Insert(Cachedata).DoCommandAsync();
                }
                catch (System.Exception ex)
                {
                    cacheAllData.Remove(Cachedata);
                    throw ex;
                }
                finally
                {
                    mut.ReleaseMutex();
                }
            }
        }

        public void UpdateCache(string id, LODValue lod, string filePath, string version, ResStyle resStyle, string category)
        {
            // In memory, the entries with this id, lod and style are changed, as the database
            // update below.
            for (int i = 0; i < cacheAllData.Count; i++)
            {
                // LOD and style are compared by enum name, the form AddFileCache stored them in.
                if (cacheAllData[i].Id == id && cacheAllData[i].LodValue == lod.ToString() && cacheAllData[i].StyleValue == resStyle.ToString())
                {
                    cacheAllData[i].FilePath = filePath;
                    cacheAllData[i].Version = version;
                    cacheAllData[i].Category = category;
                }
            }

            // The database timestamp uses millisecond precision; text values are escaped, while
            // lod and style are enum names.
            string updateParamStr = string.Format("file_path='{0}', create_time='{1}', version='{2}', category='{3}'", EscapeSql(filePath), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), EscapeSql(version), EscapeSql(category));
            Mutex mut = cacheMutex;
            {
                try
                {
                    mut.WaitOne();
                    SqlClient.Instance.Update<FileCacheData>().SetParamValue(updateParamStr).Where("id='" + EscapeSql(id) + "' AND lod='" + lod.ToString() + "' AND res_style='" + resStyle.ToString() + "'").DoCommandAsync();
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

        //清空
        public void Clear()
        {
            // Removes every row and every in-memory entry.
            SqlClient.Instance.Delete<FileCacheData>().DoCommandAsync();
            cacheAllData.Clear();
        }

        public void DelFileCacheTable(FileCacheData data)
        {
            // Touches only the in-memory list; the database row remains and comes back on the next
            // load or RefreshCache.
            if (data != null)
            {
                cacheAllData.Remove(data);
            }
        }

        //根据guid删除数据
        public void DelFileDBByID(string id, FileCacheData data)
        {
            // Memory loses only the given object, while the database loses every row with this id,
            // whatever its LOD or style.
            if (data != null)
            {
                cacheAllData.Remove(data);
            }
            SqlClient.Instance.Delete<FileCacheData>().Where("id='" + EscapeSql(id) + "'").DoCommandAsync();
        }

        //删除缓存信息
        public void DelFileCache(FileCacheData deleteData)
        {
            if (deleteData != null)
            {
                cacheAllData.Remove(deleteData);
                // Seven columns are matched so only rows identical to this entry are deleted.
                string whereStr = string.Format("id='{0}' and resource_id='{1}' and lod='{2}' and res_style='{3}' and category='{4}' and platform='{5}' and file_path='{6}'", EscapeSql(deleteData.Id), EscapeSql(deleteData.ResourceId), EscapeSql(deleteData.LodValue), EscapeSql(deleteData.StyleValue), EscapeSql(deleteData.Category), EscapeSql(deleteData.Platform), EscapeSql(deleteData.FilePath));
                SqlClient.Instance.Delete<FileCacheData>().Where(whereStr).DoCommandAsync();
            }
        }

        public string GetDataPath()
        {
            return DataPath;
        }

        //获取所有缓存数据
        public List<FileCacheData> GetAllCacheDatas()
        {
            // A new list holding the same entries, so callers can add or remove items without
            // changing the cache; edits to an entry itself are shared.
            return new List<FileCacheData>(cacheAllData.ToArray());
        }

        private void LoadAllCache()
        {
            cacheAllData.Clear();
            // Created synchronously so the select that follows finds the table.
            SqlClient.Instance.CreateTable<FileCacheData>().DoCommandSync();
            cacheAllData = SqlClient.Instance.Select().DoRead<FileCacheData>();
        }

        /// <summary>
        /// An entry is invalid when neither a file nor a directory exists at DataPath + FilePath.
        /// </summary>
        public void CheckCache()
        {
            for (int i = 0; i < cacheAllData.Count; i++)
            {
                // Joined by plain concatenation, so DataPath needs a trailing separator or
                // FilePath a leading one.
                string path = DataPath + cacheAllData[i].FilePath;
                if (!File.Exists(path) && !Directory.Exists(path))
                {
                    cacheAllData[i].invalid = true;
                }
            }
            List<FileCacheData> removeList = new List<FileCacheData>();
            for (int i = 0; i < cacheAllData.Count; i++)
            {
                if (cacheAllData[i].invalid)
                {
                    removeList.Add(cacheAllData[i]);
                }
            }
            // Each invalid row is deleted by all its fields, so valid rows sharing its id stay.
            for (int i = 0; i < removeList.Count; i++)
            {
                DelFileCache(removeList[i]);
            }
            // Rebuilt from the flags, after DelFileCache has already removed those entries one by
            // one.
            List<FileCacheData> realCache = new List<FileCacheData>();
            for (int i = 0; i < cacheAllData.Count; i++)
            {
                if (!cacheAllData[i].invalid)
                {
                    realCache.Add(cacheAllData[i]);
                }
            }
            cacheAllData = realCache;
        }

        //按资源id查找缓存信息
        public FileCacheData FindCacheById(string id)
        {
            // Matches Id only, so when several LODs or styles share an id the first loaded entry
            // wins; null when none matches.
            FileCacheData info = null;
            for (int i = 0; i < cacheAllData.Count; i++)
            {
                if (cacheAllData[i].Id == id)
                {
                    info = cacheAllData[i];
                    break;
                }
            }
            return info;
        }

        /// <summary>
        /// Asset entries only (IsLogo false), matched by resource id, category and platform; first
        /// match or null.
        /// </summary>
        public FileCacheData FindFileCacheByResourceId(string resourceId, string category, string platform)
        {
            FileCacheData ret = null;
            for (int i = 0; i < cacheAllData.Count; i++)
            {
                if (cacheAllData[i].ResourceId == resourceId && cacheAllData[i].Category == category && cacheAllData[i].Platform == platform && !cacheAllData[i].IsLogo)
                {
                    ret = cacheAllData[i];
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Logo entries only, matched by resource id; first match or null.
        /// </summary>
        public FileCacheData FindLogoCacheByResourceId(string resourceId)
        {
            FileCacheData ret = null;
            for (int i = 0; i < cacheAllData.Count; i++)
            {
                if (cacheAllData[i].ResourceId == resourceId && cacheAllData[i].IsLogo)
                {
                    ret = cacheAllData[i];
                    break;
                }
            }
            return ret;
        }
        
        public void RefreshCache()
        {
            // Rereads the table without the file-existence check that Init runs, so entries for
            // missing files can reappear.
            cacheAllData.Clear();
            cacheAllData = SqlClient.Instance.Select().DoRead<FileCacheData>();
        }

        public void CloseCache()
        {
            // Closes the SqlClient.Instance connection, which LogoCacheClient uses as well.
            SqlClient.Instance.CloseConnection();
        }
    }
}

using System;
using System.Collections.Generic;
using ObnoBex;
using System.IO;
using UnityEngine;

namespace GarreLor
{
    /// <summary>
    /// Wraps FileCacheData rows in the shared SqlClient database. Stored file paths are relative to
    /// _dataPath, which is set only by Init or SetInit.
    /// </summary>
    internal class FileCacheClient
    {
        private string _dataPath;
        public string GetDataPath()
        {
            return _dataPath;
        }

        public void CloseCache()
        {
            SqlClient.Instance.Close();
        }
        /// <summary>
        /// 添加表缓存
        /// </summary>
        /// <param name="data"></param>
        public void AddFileCache(FileCacheData data)
        {
            try
            {
                SqlClient.Instance.Insert(data).DoCommandSync();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 添加Url模式的文件缓存
        /// </summary>
        public void AddFileCache(string id, string resourceId, LODValue lod,string category,string platform,
            string filePath, string version, string md5Code = "", bool isLocal = false,bool isLogo=false,
            ResStyle style=ResStyle.ORIGINAL)
        {
            try
            {
                FileCacheData data = new FileCacheData();
                data.Id = id;
                data.ResourceId = resourceId;
                data.LodValue = lod.ToString();
                data.Category = category;
                data.Platform = platform;
                // Stored relative to _dataPath so the entry still resolves after the data folder
                // moves.
                data.FilePath = RelativePath(filePath);
                data.Md5Code = md5Code;
                data.Version = version;
                data.IsLocal = isLocal;
                data.IsLogo = isLogo;
                data.StyleValue = style.ToString();
                AddFileCache(data);

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 删除文件缓存表
        /// </summary>
        /// <param name="data"></param>
        public void DelFileCacheTable(FileCacheData data)
        {
            if (data != null)
            {
                string delFilePath = _dataPath + data.FilePath;
                // Deletes the file before the row; the row is removed even if the file delete
                // fails.
                DeleteFile(delFilePath);
                string deleteId = data.Id;
                // Single quotes are doubled so an id containing one cannot end the SQL string
                // early.
                SqlClient.Instance.Delete<FileCacheData>().Where("Id='" + EscapeSql(deleteId) + "'").DoCommandAsync();
            }
            else
            {
                MyDebug.Log("DelCache No have Item", LogType.Error);
            }
        }
        /// <summary>
        /// 删除文件数据库记录
        /// </summary>
        public void DelFileDBByID(string deleteId, FileCacheData data)
        {
            if (data != null)
            {
                string delFilePath = _dataPath + data.FilePath;
                DeleteFile(delFilePath);
                SqlClient.Instance.Delete<FileCacheData>().Where("Id='" + EscapeSql(deleteId) + "'").DoCommandAsync();
            }
            else
            {
                MyDebug.Log("DelCache No have Item", LogType.Error);
            }
        }
        /// <summary>
        /// 删除文件缓存表
        /// </summary>
        /// <param name="data"></param>
        public void DelFileCache(FileCacheData data)
        {
            if (null != data)
            {
                string deleteId = data.Id;
                // Local and logo files belong to other owners, so only the row goes and their
                // files on disk stay.
                if(!(data.IsLocal||data.IsLogo))
                {
                     string delFilePath = _dataPath + data.FilePath;
                     DeleteFile(delFilePath);
                }
               
                SqlClient.Instance.Delete<FileCacheData>().Where("Id='" + EscapeSql(deleteId) + "'").DoCommandAsync();
            }
        }
        /// <summary>
        /// 通过赋值修改文件缓存表
        /// </summary>
        /// <param name="updateId"></param>
        /// <param name="curVersion"></param>
        public void UpdateCache(string updateId, LODValue lod, string filePath, string curVersion,ResStyle style,string styleCategory)
        {
            try
            {
                // The LOD name selects the column that receives the path; a LOD with no matching
                // column makes the statement fail. The error comes from the async command, so this
                // catch may not see it.
                string sql_update = "Update FileCacheData set Category = '" + EscapeSql(styleCategory) + "', `" + lod.ToString() + "` = '" + EscapeSql(RelativePath(filePath)) + "', Version = '" + EscapeSql(curVersion) + "' , StyleValue = '"+style.ToString()+"' where Id = '" + EscapeSql(updateId) + "'";
                SqlClient.Instance.SetCommandAndParam(sql_update).DoCommandAsync();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// 刷新缓存表
        /// </summary>
        public void RefreshCache()
        {
            try
            {
                SqlClient.Instance.Delete<FileCacheData>().DoCommandAsync();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        
        /// <summary>
        /// 浏览所有数据
        /// </summary>
        /// <returns></returns>
        public List<FileCacheData> GetAllCacheDatas()
        {
            List<FileCacheData> allData = new List<FileCacheData>();
            
            // Reads synchronously, so callers wait on the database for the whole table.
            var result = SqlClient.Instance.SelectAll<FileCacheData>().DoCommandSync();
            result.Fetch(allData);
            return allData;

        }
        /// <summary>
        /// 通过ID查找数据
        /// </summary>
        /// <param name="cacheId"></param>
        /// <returns></returns>
        public FileCacheData GetDataByID(string cacheId, string platform = "")
        {
            FileCacheData getData = null;
            try
            {
                var result = SqlClient.Instance.Select<FileCacheData>().Where("Id='" + EscapeSql(cacheId) + "'").DoCommandSync();
                // Takes element 0; if no row matches, the error is caught and logged and null is
                // returned.
                getData = result.Element<FileCacheData>(0);
            }
            catch (Exception ex)
            {
                MyDebug.Log("GetDataByID:   "+ex.Message, LogType.Error);
            }
            return getData;
        }

        /// <summary>
        /// 通过依据条件查询数据
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public List<FileCacheData> GetDataByCondition(string condition)
        {
            List<FileCacheData> getData = new List<FileCacheData>();
            try
            {
                var result = SqlClient.Instance.Select<FileCacheData>().Where(condition).DoCommandSync();
                result.Fetch(getData);
            }
            catch (Exception ex)
            {
                MyDebug.Log(ex.Message, LogType.Error);
            }
            return getData;
        }

        /// <summary>
        /// 通过ResourceId查找数据
        /// </summary>
        public List<FileCacheData> GetDataByResourceIdAll(string cacheId)
        {
            String condition = string.Format("ResourceId='{0}'",EscapeSql(cacheId));
            List<FileCacheData> getData = new List<FileCacheData>();
            try
            {
                var result = SqlClient.Instance.Select<FileCacheData>().Where(condition).DoCommandSync();

                result.Fetch(getData);
            }
            catch (Exception ex)
            {
                MyDebug.Log(ex.Message, LogType.Error);
            }
            return getData;
        }
        /// <summary>
        /// 设置DB文件库
        /// </summary>
        /// <param name="dataPath"></param>
        public void Init(string dataPath, string dbName)
        {
            // dbName is ignored here; only the folder is kept for building paths.
            _dataPath = dataPath;
        }
        /// <summary>
        /// 按客户指定设置缓存，重启后生效
        /// </summary>
        public void SetInit(string dataPath, string dbName)
        {
            _dataPath = dataPath;
        }
        /// <summary>
        /// 清空数据库
        /// </summary>
        public void Clear()
        {
            // Synchronous delete then VACUUM, so the database file shrinks before the call
            // returns.
            SqlClient.Instance.Delete<FileCacheData>().DoCommandSync();
            SqlClient.Instance.VacuumCommand().DoCommandSync();

        }

        #region
        /// <summary>
        /// 删除文件(File)
        /// </summary>
        /// <returns></returns>
        private bool DeleteFile(string delFilePath)
        {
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

        private string RelativePath(string AbsoloutHandle)
        {
            // An absolute path under _dataPath becomes relative to it, e.g.
            // "<data>/cache/file/a.bin" becomes "cache/file/a.bin".
            string tempHold = FileUtility.GeRelativeFilePath(_dataPath, AbsoloutHandle);
            return tempHold;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Null passes through, so the calling concatenation writes an empty value between the
            // quotes.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion
    }
}

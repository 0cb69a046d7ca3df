/*
 * Database-side helpers of FileCacheClient: they read and write FileCacheData rows through
 * SqlClient.Instance with synchronous commands, and remove files and folders on disk. The ID and
 * resource-id queries pass their argument through EscapeSql and build the WHERE text by joining
 * strings, while GetDataByCondition takes a ready WHERE text as given. Read errors are logged and
 * turned into null or a list as it stands, while insert errors reach the caller.
 */
using System;
using System.Collections.Generic;
using ObnoBex;
using System.IO;
using UnityEngine;

namespace GarreLor
{
    /// <summary>
    /// Wraps FileCacheData rows in the shared SqlClient database. Stored file paths are relative to
    /// DataPath, which is set only by Init or SetInit.
    /// </summary>
    internal partial class FileCacheClient
    {
        /// <summary>
        /// 添加表缓存
        /// </summary>
        /// <param name="data"></param>
        public void AddFileCache(FileCacheData data)
        {
            // Nothing is logged here; any failure from the insert propagates to the caller.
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
        /// 通过ID查找数据
        /// </summary>
        /// <param name="cacheId"></param>
        /// <returns></returns>
        public FileCacheData GetDataByID(string cacheId, string platform = "")
        {
            FileCacheData getData = null;
            try
            {
                // cacheId goes through EscapeSql before it is placed inside Id='...'; the row at
                // index 0 of the result is taken.
                var result = SqlClient.Instance.Select<FileCacheData>().Where("Id='" + EscapeSql(cacheId) + "'").DoCommandSync();
                getData = result.Element<FileCacheData>(0);
            }
            catch (Exception ex)
            {
                // Any exception from the query or from reading its first row is logged, and null
                // is returned.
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
                // condition is used as the whole WHERE text, for example resource_id='abc';
                // callers build and quote it themselves.
                var result = SqlClient.Instance.Select<FileCacheData>().Where(condition).DoCommandSync();
                result.Fetch(getData);
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the list is returned as it stands, so an
                // empty list can mean either no rows or a failed query.
                MyDebug.Log(ex.Message, LogType.Error);
            }
            return getData;
        }

        /// <summary>
        /// 通过ResourceId查找数据
        /// </summary>
        public List<FileCacheData> GetDataByResourceIdAll(string cacheId)
        {
            // The result is every row with that resource_id, whatever its category, version, LOD
            // or platform.
            String condition = string.Format("resource_id='{0}'",EscapeSql(cacheId));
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
        #region
        /// <summary>
        /// 删除文件(File)
        /// </summary>
        /// <returns></returns>
        private bool DeleteFile(string delFilePath)
        {
            // Returns true only when the file existed and File.Delete did not throw; a missing
            // file is logged as an error and gives false.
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
                // A missing folder is a no-op; exceptions from the recursive delete are logged and
                // not rethrown.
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
            // An absolute path under DataPath becomes relative to it, e.g.
            // "<data>/cache/file/a.bin" becomes "cache/file/a.bin".
            return FileUtility.GeRelativeFilePath(DataPath, AbsoloutHandle);
        }

        #endregion
    }
}

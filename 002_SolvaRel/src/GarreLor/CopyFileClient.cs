/*
 * Runs file and folder copies on background threads and reports each result through a callback
 * fired from Update on the thread that calls it. StartCopyResources stores a CopyFileParam and a
 * callback per task ID, then starts one worker thread: a one-entry list takes the chunked
 * single-resource path, and any other list is copied entry by entry. Workers change the shared
 * CopyFileParam object and save it under _TaskLocker. ExcuteCallback takes a snapshot of the task
 * IDs, and for each task that is no longer Waiting or Copying it calls the callback once and
 * removes it. StopCopyTask marks unfinished tasks as Stop, and workers check for this between
 * files or chunks.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
namespace GarreLor
{
    class CopyFileClient
    {
        /// <summary>
        /// Callback per task ID, guarded by _CallBackLocker. An entry is removed after its callback
        /// runs, so each callback fires at most once.
        /// </summary>
        private Dictionary<string, CopyCallBack> CallBackDic;
        /// <summary>
        /// State per task, shared by worker threads and the Update caller and guarded by
        /// _TaskLocker. Nothing in this class removes entries, so a task ID can't be reused on the
        /// same client.
        /// </summary>
        private Dictionary<string, CopyFileParam> AllCopyTaskDic;
        /// <summary>
        /// Scratch list reused by ExcuteCallback to hold a snapshot of the task IDs. It is cleared
        /// after every pass.
        /// </summary>
        private List<string> TaskIDs;
        private object _TaskLocker = new object();
        private object _CallBackLocker = new object();
        public CopyFileClient()
        {
            CallBackDic = new Dictionary<string, CopyCallBack>();
            AllCopyTaskDic = new Dictionary<string, CopyFileParam>();
            TaskIDs = new List<string>();
        }

        /// <summary>
        /// Must be called repeatedly for any callback to fire. Callbacks run on whatever thread
        /// calls this method, not on the copy threads.
        /// </summary>
        public void Update()
        {
            ExcuteCallback();
        }

        /// <summary>
        /// 复制资源
        /// </summary>
        /// <param name="taskID">复制任务ID</param>
        /// <param name="listFiles">所有需要复制的文件，需要复制的文件将会过滤出来，也就是只复制丢失的文件</param>
        /// <param name="callBack">复制结果回调</param>
        /// <param name="bCover">true 覆盖目标文件 false 不覆盖</param>
        public void StartCopyResources(string taskID, List<CopyFileResult> listFiles, CopyCallBack callBack, bool bCover = true)
        {
            CopyFileParam param = new CopyFileParam();
            param._taskID = taskID;
            param._listResult = listFiles;
            param._bCover = bCover;
            // Waiting keeps ExcuteCallback from reporting the task until a worker has moved it to
            // a final status.
            param._status = CopyStatus.Waiting;
            lock (_TaskLocker)
            {
                // Dictionary.Add throws on a duplicate task ID, so a repeated ID fails here before
                // any thread starts or any callback is registered.
                AllCopyTaskDic.Add(taskID, param);
            }
            lock (_CallBackLocker)
            {
                CallBackDic.Add(taskID, callBack);
            }
            // A one-entry list goes to the single-resource path, which copies a large file in
            // chunks or copies a folder with per-file progress. Any other count, including zero,
            // goes to the multi-file path; with zero entries that thread reports success at once.
            if (listFiles.Count == 1)
            {
                Thread th = new Thread(TCopySingleResource);
                // A background thread does not keep the process alive if the copy is still running
                // at shutdown.
                th.IsBackground = true;
                th.Name = "CopySingleFile_" + taskID;
                th.Start(param);
            }
            else
            {
                Thread th = new Thread(TCopyResources);
                th.IsBackground = true;
                th.Name = "CopyFiles_" + taskID;
                th.Start(param);
            }

        }

        /// <summary>
        /// 获取复制进度
        /// </summary>
        /// <param name="taskID">任务ID</param>
        /// <returns></returns>
        public float GetCopyProgress(string taskID)
        {
            // The value is in the range 0 to 1, rounded to two decimals. An unknown task ID also
            // returns 0, the same as a task that has just started.
            CopyFileParam param = GetCopyFileParam(taskID);
            if (param != null)
            {
                return param._progress;
            }
            return 0;
        }

        /// <summary>
        /// 关闭复制任务
        /// </summary>
        public void StopCopyTask()
        {
            // Any task that hasn't reached Success or Failded becomes Stop with an error message.
            // Worker threads see this at their next check, and ExcuteCallback then reports the
            // task to its callback.
            List<string> taskIDList = new List<string>(AllCopyTaskDic.Keys);
            for (int i = 0; i < taskIDList.Count; i++)
            {
                CopyFileParam param =GetCopyFileParam(taskIDList[i]);
                if (param._status == CopyStatus.Failded || param._status == CopyStatus.Success)
                {
                    continue;
                }
                param._status = CopyStatus.Stop;
                param._errMsg = "任务终止";
                SaveCopyTaskToDic(taskIDList[i],param);
            }
        }

        /// <summary>
        /// 复制文件线程
        /// </summary>
        /// <param name="obj"></param>
        void TCopyResources(object obj)
        {
            // Anything other than a CopyFileParam ends the thread without changing any status.
            CopyFileParam param = obj as CopyFileParam;
            if (param == null)
            {
                return;
            }
            param._status = CopyStatus.Copying;
            int nCount = 0;
            foreach (CopyFileResult res in param._listResult)
            {
                // The stop check runs before each entry, so an entry that has already started is
                // finished before the thread exits.
                if (param._status == CopyStatus.Stop)
                {
                    MyDebug.Log("id: " + param._taskID + "  err: " + param._errMsg, LogType.Error);
                    return;
                }
                nCount++;
                // A non-empty path from ResFactory means the resource is treated as already
                // present. The entry counts as copied without touching the file system.
                string cachedPath = ResFactory.Instance.GetFilePathByResourceId(res._GUID);
                if (!string.IsNullOrEmpty(cachedPath))
                {
                    param._errMsg = "";
                }
                else
                {
                    // CopyRes returns an empty string on success and an error text otherwise.
                    param._errMsg = CopyRes(res._SourceRes.FilePath, res._DestResPath, param._bCover);
                }
                //正常判断应该是全部复制完，才算完成，这样可以发挥出缓存的优势
                param._progress = CountCopyProgress(nCount, param._listResult.Count);
                SaveCopyTaskToDic(param._taskID, param);
                if (!string.IsNullOrEmpty(param._errMsg))
                {
                    param._status = CopyStatus.Failded;
                    SaveCopyTaskToDic(param._taskID, param);
                    return;
                }
                // Success is set inside the loop as soon as the last entry has copied without
                // error.
                if (nCount == param._listResult.Count)
                {
                    param._status = CopyStatus.Success;
                    SaveCopyTaskToDic(param._taskID, param);
                }
            }
            // With an empty list the loop never runs, so the task is marked complete here with
            // full progress.
            if (param._listResult.Count == 0)
            {
                param._progress = 1;
                param._status = CopyStatus.Success;
                SaveCopyTaskToDic(param._taskID, param);
            }
        }

        /// <summary>
        /// 复制单个文件，支持文件夹
        /// </summary>
        /// <param name="obj"></param>
        void TCopySingleResource(object obj)
        {
            CopyFileParam param = obj as CopyFileParam;
            if (param == null)
            {
                return;
            }
            param._status = CopyStatus.Copying;
            // StartCopyResources only sends one-entry lists here. This branch fails the task if an
            // empty list ever reaches it.
            if (param._listResult.Count < 1)
            {
                param._errMsg = "单个资源复制错误";
                MyDebug.Log(param._errMsg, LogType.Error);
                param._status = CopyStatus.Failded;
                SaveCopyTaskToDic(param._taskID, param);
                return;
            }
            // Only the first entry is used, and unlike the multi-file path no ResFactory cache
            // lookup is made.
            string srcFile = param._listResult[0]._SourceRes.FilePath;
            string destFile = param._listResult[0]._DestResPath;
            //分片复制的缓冲区大小
            int maxBufferSzie = 1024 * 1024 * 100;
            int nLength;
            // A path is first checked as a file and then as a folder. A path that is neither fails
            // the task.
            if (File.Exists(srcFile))
            {
                FileStream srcStream;
                try
                {
                    srcStream = new FileStream(srcFile, FileMode.Open, FileAccess.Read);
                }
                catch (System.Exception e)
                {
                    param._errMsg = string.Format("[{0}] 文件操作异常[{1}]", srcFile, e.Message);
                    MyDebug.Log(param._errMsg, LogType.Warning);
                    param._status = CopyStatus.Failded;
                    SaveCopyTaskToDic(param._taskID, param);
                    return;
                }
                try
                {
                    // Opening with OpenOrCreate makes sure the destination exists, because the
                    // Truncate open below throws if the file is missing. With _bCover false,
                    // CreateNew throws if it exists already, as File.Copy does on the other paths.
                    // Failures here are reported the same way as a failed source open.
                    FileStream dest = new FileStream(destFile, param._bCover ? FileMode.OpenOrCreate : FileMode.CreateNew);
                    dest.Close();
                    dest.Dispose();
                }
                catch(System.Exception e)
                {
                    srcStream.Close();
                    param._errMsg = string.Format("[{0}] 文件操作异常[{1}]", destFile, e.Message);
                    MyDebug.Log(param._errMsg, LogType.Warning);
                    param._status = CopyStatus.Failded;
                    SaveCopyTaskToDic(param._taskID, param);
                    return;
                }
                FileStream destStream = null;
                try
                {
                    // Truncate empties an existing destination, so no bytes from a longer old file
                    // are left past the new end.
                    destStream = new FileStream(destFile, FileMode.Truncate, FileAccess.Write);

                    // The comparison is strict, so a file of exactly 100 MiB takes the
                    // single-buffer branch.
                    if (maxBufferSzie < srcStream.Length)
                    {
                        byte[] buffer = new byte[maxBufferSzie];
                        long copiedBytes = 0;
                        //文件比较大,分片复制
                        while (copiedBytes <= srcStream.Length - maxBufferSzie)
                        {
                            //复制取消
                            if (param._status == CopyStatus.Stop)
                            {
                                MyDebug.Log("id: " + param._taskID + "  err: " + param._errMsg, LogType.Error);
                                srcStream.Close();
                                destStream.Close();
                                return;
                            }
                            //复制进度
                            nLength = srcStream.Read(buffer, 0, maxBufferSzie);
                            srcStream.Flush();
                            destStream.Write(buffer, 0, maxBufferSzie);
                            destStream.Flush();
                            // Keeps the write position equal to the read position after each
                            // chunk.
                            destStream.Position = srcStream.Position;

                            copiedBytes += nLength;

                            param._progress = CountCopyProgress(copiedBytes, srcStream.Length);
                            SaveCopyTaskToDic(param._taskID, param);
                        }
                        // When the loop ends, copiedBytes is greater than Length minus one chunk,
                        // so the remainder is less than one chunk and fits in an int. It can be 0
                        // when the length is an exact multiple of the chunk size.
                        int remain = (int)(srcStream.Length - copiedBytes);
                        nLength = srcStream.Read(buffer, 0, remain);
                        srcStream.Flush();
                        destStream.Write(buffer, 0, remain);
                        destStream.Flush();
                    }
                    else
                    {
                        // The array is sized to the whole file, at most 100 MiB on this branch.
                        byte[] bytes = new byte[srcStream.Length];
                        srcStream.Read(bytes, 0, (int)srcStream.Length);
                        srcStream.Flush();
                        destStream.Write(bytes, 0, (int)srcStream.Length);
                        destStream.Flush();

                    }
                }
                catch (System.Exception e)
                {
                    // A failed open, read or write closes both files and fails the task.
                    srcStream.Close();
                    destStream?.Close();
                    param._errMsg = string.Format("[{0}] 文件操作异常[{1}]", destFile, e.Message);
                    MyDebug.Log(param._errMsg, LogType.Warning);
                    param._status = CopyStatus.Failded;
                    SaveCopyTaskToDic(param._taskID, param);
                    return;
                }
                srcStream.Close();
                destStream.Close();

                // Progress is set to 1 only after both streams are closed, because chunk progress
                // stops short of 1 before the last chunk.
                param._progress = 1;
                param._status = CopyStatus.Success;
                SaveCopyTaskToDic(param._taskID, param);
            }
            else if (Directory.Exists(srcFile))
            {
                // Files are counted up front to give per-file progress a denominator. Folders
                // themselves are not counted.
                int count = GetFilesCount(srcFile);
                int copied = 0;
                // copied is passed by reference, so every level of the recursion adds to one
                // shared count.
                param._errMsg = CopyDirectoryWithFilesCount(param, count, ref copied, srcFile, destFile, param._bCover);
                if (!string.IsNullOrEmpty(param._errMsg))
                {
                    param._status = CopyStatus.Failded;
                    SaveCopyTaskToDic(param._taskID, param);
                    return;
                }
                param._status = CopyStatus.Success;
                SaveCopyTaskToDic(param._taskID, param);
            }
            else
            {
                // The source path exists as neither a file nor a folder.
                param._errMsg = string.Format("[{0}] 资源不存在", srcFile);
                MyDebug.Log(param._errMsg, LogType.Warning);
                param._status = CopyStatus.Failded;
                SaveCopyTaskToDic(param._taskID, param);
                return;
            }
        }

        /// <summary>
        /// 计算复制进度
        /// </summary>
        /// <param name="existFiles">当前已复制文件</param>
        /// <param name="totalFiles">总共需要复制的文件</param>
        /// <returns></returns>
        float CountCopyProgress(long existFiles, long totalFiles)
        {
            // Converting to float before dividing avoids integer division, which would give 0 for
            // any partial count.
            float exist = existFiles;
            float total = totalFiles;
            // A zero or negative total returns 0 rather than dividing by zero.
            if (total < 1)
            {
                return 0;
            }
            // The result is capped at 1 and rounded to two decimals. For example, 1 of 3 gives
            // 0.33 and 2 of 3 gives 0.67.
            float result = System.Math.Min(exist / total, 1);
            return (float)System.Math.Round(result, 2);
        }


        /// <summary>
        /// 复制文件或者文件夹
        /// </summary>
        /// <param name="srcFile"> 原始文件夹或者文件 应该是绝对路径</param>
        /// <param name="destFile"> 目标文件 应该是绝对路径</param>
        /// <returns></returns>
        private string CopyRes(string srcFile, string destFile, bool bCover = true)
        {
            // An empty string means success, and any other value is the error text. Callers test
            // it with string.IsNullOrEmpty.
            string result = "";
            if (File.Exists(srcFile))
            {
                result = CopyFile(srcFile, destFile,bCover);
            }
            else if (Directory.Exists(srcFile))
            {
                result = CopyDirectory(srcFile, destFile,bCover);
            }
            else
            {
                result = srcFile + "  错误的资源";
                MyDebug.Log(result, LogType.Warning);
            }
            return result;
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="srcFile"></param>
        /// <param name="destFile"></param>
        /// <param name="bCover"></param>
        /// <returns></returns>
        private string CopyFile(string srcFile, string destFile,bool bCover = true)
        {
            if (!File.Exists(srcFile))
            {
                return srcFile + "文件不存在";
            }
            try
            {
                // The third argument is the overwrite flag. With bCover false an existing
                // destination throws, and the message is returned as the error.
                File.Copy(srcFile, destFile, bCover);
            }
            catch (System.Exception ex)
            {
                MyDebug.Log(ex.Message, LogType.Warning);
                return ex.Message;
            }
            return "";
        }

        /// <summary>
        /// 复制文件夹
        /// </summary>
        /// <param name="srcPath">原始文件夹路径 应该是绝对路径</param>
        /// <param name="destPath">目标文件夹路径 应该是绝对路径</param>
        /// <returns></returns>
        private string CopyDirectory(string srcPath, string destPath, bool bCover = true)
        {
            string result = "";
            // Child paths are built by joining names with a forward slash.
            const string PathSeperator = "/";
            try
            {
                if (!Directory.Exists(destPath))
                {
                    Directory.CreateDirectory(destPath);
                }
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                // Lists both files and folders of this level only. Deeper levels are handled by
                // the recursive call.
                FileSystemInfo[] fileInfoList = dir.GetFileSystemInfos();
                foreach (FileSystemInfo fsInfo in fileInfoList)
                {
                    if (fsInfo is DirectoryInfo)
                    {
                        if (!Directory.Exists(destPath + PathSeperator + fsInfo.Name))
                        {
                            Directory.CreateDirectory(destPath + PathSeperator + fsInfo.Name);
                        }
                        //递归为文件目录拷贝资源
                        result = CopyDirectory(fsInfo.FullName, destPath + PathSeperator + fsInfo.Name, bCover);
                        // The first error from a subfolder stops the whole copy. Files copied
                        // before it stay in place.
                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }
                    }
                    else
                    {

                        File.Copy(fsInfo.FullName, destPath + PathSeperator + fsInfo.Name, bCover);
                    }
                }
            }
            catch (System.Exception ex)
            {
                result = string.Format("复制文件夹错误 err: = {0}", ex.ToString());
                MyDebug.Log(result, LogType.Warning);
                return result;
            }

            return result;
        }

        /// <summary>
        /// 复制文件夹
        /// </summary>
        /// <param name="srcPath">原始文件夹路径 应该是绝对路径</param>
        /// <param name="destPath">目标文件夹路径 应该是绝对路径</param>
        /// <returns></returns>
        private string CopyDirectoryWithFilesCount(CopyFileParam param, int nTotalFiles, ref int nFiles, string srcPath, string destPath, bool bCover = true)
        {
            string result = "";
            const string PathSeperator = "/";
            try
            {
                if (!Directory.Exists(destPath))
                {
                    Directory.CreateDirectory(destPath);
                }
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileInfoList = dir.GetFileSystemInfos();
                foreach (FileSystemInfo fsInfo in fileInfoList)
                {
                    if (fsInfo is DirectoryInfo)
                    {
                        if (!Directory.Exists(destPath + PathSeperator + fsInfo.Name))
                        {
                            Directory.CreateDirectory(destPath + PathSeperator + fsInfo.Name);
                        }
                        //递归为文件目录拷贝资源
                        result = CopyDirectoryWithFilesCount(param, nTotalFiles, ref nFiles, fsInfo.FullName, destPath + PathSeperator + fsInfo.Name, bCover);
                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }

                    }
                    else
                    {
                        File.Copy(fsInfo.FullName, destPath + PathSeperator + fsInfo.Name, bCover);
                        nFiles++;
                        // For example, with 10 files in the tree, progress after the 4th copy is
                        // 0.4, whichever subfolder that file was in.
                        param._progress = CountCopyProgress(nFiles, nTotalFiles);
                        SaveCopyTaskToDic(param._taskID, param);
                    }
                }
            }
            catch (System.Exception ex)
            {
                result = string.Format("复制文件夹错误 err: = {0}", ex.ToString());
                MyDebug.Log(result, LogType.Warning);
                return result;
            }

            return result;
        }

        /// <summary>
        /// 重复遍历文件总数
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        private int GetFilesCount(string dirPath)
        {
            // Counts files in this folder plus, recursively, in every subfolder. Subfolder entries
            // are not counted.
            DirectoryInfo fatherDirectory = new DirectoryInfo(dirPath);
            int count = 0;
            count += fatherDirectory.GetFiles().Length;
            DirectoryInfo[] childDIrectory = fatherDirectory.GetDirectories();
            foreach (DirectoryInfo cDir in childDIrectory)
            {
                count += GetFilesCount(cDir.ToString());
            }
            return count;
        }

        /// <summary>
        /// 保存任务
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="param"></param>
        private void SaveCopyTaskToDic(string taskID, CopyFileParam param)
        {
            lock (_TaskLocker)
            {
                // Workers change the same CopyFileParam object that was stored at start, so this
                // stores that same reference again under the lock. It also adds the entry if the
                // ID is missing.
                AllCopyTaskDic[taskID] = param;
            }
        }

        /// <summary>
        /// 获取任务
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        private CopyFileParam GetCopyFileParam(string taskID)
        {
            lock (_TaskLocker)
            {
                // Returns null for an unknown ID, and callers check for null before using the
                // result.
                if (AllCopyTaskDic.ContainsKey(taskID))
                {
                    return AllCopyTaskDic[taskID];
                }
            }
            return null;
        }

        /// <summary>
        /// 获取回调
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        private CopyCallBack GetCopyCallBack(string taskID)
        {
            lock (_CallBackLocker)
            {
                // Also returns null once a callback has run and been removed, which is how
                // ExcuteCallback skips tasks it has already reported.
                if (CallBackDic.ContainsKey(taskID))
                {
                    return CallBackDic[taskID];
                }
            }
            return null;
        }

        /// <summary>
        /// 删除回调
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        private void RemoveCallBack(string taskID)
        {
            lock (_CallBackLocker)
            {
                if (CallBackDic.ContainsKey(taskID))
                {
                    CallBackDic.Remove(taskID);
                }
            }
        }

        /// <summary>
        /// 检测已经完成的任务并执行回调，执行后删除回调
        /// </summary>
        void ExcuteCallback()
        {
            // Skips the snapshot and locking entirely while no task has ever been started.
            if (AllCopyTaskDic.Count == 0)
            {
                return;
            }
            // Copying the keys under the lock lets the loop below run callbacks without holding
            // _TaskLocker, so workers can keep saving progress meanwhile.
            lock (_TaskLocker)
            {
                foreach (var item in AllCopyTaskDic)
                {
                    TaskIDs.Add(item.Key);
                }
            }
            for (int i = 0; i < TaskIDs.Count; i++)
            {
                CopyFileParam param = GetCopyFileParam(TaskIDs[i]);
                if (param == null)
                {
                    continue;
                }
                // Only tasks in a final state are reported: Success, Failded or Stop.
                if (param._status == CopyStatus.Waiting || param._status == CopyStatus.Copying)
                {
                    continue;
                }
                CopyCallBack call = GetCopyCallBack(param._taskID);
                // Finished tasks stay in the task dictionary and are checked on every pass. The
                // missing callback is what stops a second report, and a null callback given at
                // start likewise skips reporting.
                if (call == null)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(param._errMsg))
                {
                    MyDebug.Log("完成复制，err= " + param._errMsg, LogType.Warning);
                }
                // The callback receives the shared CopyFileParam object with its final status,
                // progress and error text.
                call(param);
                RemoveCallBack(param._taskID);
            }
            // Cleared so the next pass starts with a fresh snapshot instead of stacking duplicate
            // IDs.
            TaskIDs.Clear();
        }
    }
}

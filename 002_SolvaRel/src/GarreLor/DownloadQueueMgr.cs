/*
 * Keeps one shared table of download tasks keyed by task ID and routes progress, status and
 * listener updates to the TaskItem stored under each key. A task is registered through
 * AddDownLoadObject (one resource) or AddBatchDownLoad (a list of resources), which both build a
 * TaskItem and pass it to AddDownLoadTask on the singleton. Every later call finds the item
 * through FindDonwLoadTask, which returns the stored TaskItem object itself, so changes made
 * through one call are seen by all the others. Progress methods write into the item's DataBytes
 * and invoke its callbacks. Stop, pause, continue and ChangeTaskState allow a change only from
 * certain current ResDownloadStatus values.
 */
using System;
using System.Collections.Generic;
using SolvaRel.Io.Files;

namespace GarreLor
{

    /// <summary>
    /// 下载队列管理类
    /// </summary>
	internal class DownloadQueueMgr
    {
        /// <summary>
        /// locker guards every lookup and change of the queue, while dataLocker guards the byte and
        /// progress arithmetic. The two are independent, so the arithmetic does not hold up queue
        /// changes.
        /// </summary>
        private object locker = new object();
        private object dataLocker = new object();
        
        /// <summary>
        /// 任务项列队
        /// </summary>
        private Dictionary<string, TaskItem> mTaskItem;

        /// <summary>
        /// Lazily created shared instance; AddDownLoadObject and AddBatchDownLoad always register
        /// through it, even when called on another instance.
        /// </summary>
        private static DownloadQueueMgr instance;
        public static DownloadQueueMgr Instance
        {
            get
            {
                // Created on the first read of Instance; later reads return that same object.
                if (instance == null)
                {
                    instance = new DownloadQueueMgr();
                }

                return instance;
            }
        }
        
        public DownloadQueueMgr()
        {
            // The table starts empty; tasks exist in it only after AddDownLoadTask.
            mTaskItem = new Dictionary<string, TaskItem>();
        }
        
        /// <summary>
        /// 添加资源下载任务
        /// </summary>
        /// <param name="taskID">判断是否已经在队列中</param>
        /// <param name="downLoadTaskItem">项</param>
        public void AddDownLoadTask(string taskID,TaskItem downLoadTaskItem)
        {
	        // The first registration of an ID wins: a second item with the same taskID is dropped
	        // without any signal to the caller, and the stored item keeps its own resources and
	        // callbacks.
	        lock (locker)
	        {
		        if (!mTaskItem.ContainsKey(taskID))
		        {
			        mTaskItem.Add(taskID, downLoadTaskItem);
		        }
	        }
        }
        
        /// <summary>
        /// 添加对象类型的下载任务
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="id"></param>
        /// <param name="resType"></param>
        /// <param name="model"></param>
        /// <param name="progressAction"></param>
        public void AddDownLoadObject(string taskID,string id, ResType resType,object model,Action<DownloadProgress> progressAction,InterFaceType progressType)
        {
            // Wraps a single resource in a one-element ResTasks list, so the other methods can
            // treat single and batch tasks alike.
            List<ResDownloadTask> ListResTasks = new List<ResDownloadTask>();
            ResDownloadTask resDownloadTask = new ResDownloadTask(id);
            resDownloadTask.ResParamenterGet.resType = resType;
            // The type of model must match resType: LogoModel for LOGO, DownloadModel for FILE and
            // string for URL, or the cast throws InvalidCastException. For any other ResType,
            // model is not stored.
            if (resType.CompareTo(ResType.LOGO)==0)
            {
                resDownloadTask.ResParamenterGet.logoModel = (LogoModel) model;
            }
            if (resType.CompareTo(ResType.FILE)==0)
            {
                resDownloadTask.ResParamenterGet.fileModel = (DownloadModel) model;
            }
            if (resType.CompareTo(ResType.URL)==0)
            {
                resDownloadTask.ResParamenterGet.Url = (string) model;
            }
            ListResTasks.Add(resDownloadTask);
            TaskItem downLoadTaskItem = new TaskItem(taskID);
            downLoadTaskItem.ResTasks = ListResTasks;
            downLoadTaskItem.GetProgress.InterfaceTypeGet = progressType;
            // A null progressAction leaves SingledownLoadProgress at whatever value the new
            // TaskItem gives it.
            if (progressAction != null)
            {
                downLoadTaskItem.GetProgress.SingledownLoadProgress = progressAction;
            }
            // Because AddDownLoadTask ignores duplicate IDs, an existing task under taskID keeps
            // running unchanged and this new item is discarded.
            DownloadQueueMgr.Instance.AddDownLoadTask(taskID, downLoadTaskItem);
        }

        /// <summary>
        /// 添加任务对象的Http请求，失败后通过此http强行终止
        /// </summary>
        public void AddCsHttpRequest(string taskID, string id, IDownload download)
        {
	        // Does nothing if the task is missing. Otherwise the download is attached to every
	        // resource whose ID equals id, not only the first one, and to none if no ID matches.
	        TaskItem downTask =  FindDonwLoadTask(taskID);
	        if (downTask==null) return;
	        for (int i = 0; i < downTask.ResTasks.Count; i++)
	        {
		        if (downTask.ResTasks[i].ID.CompareTo(id)==0)
		        {
			        downTask.ResTasks[i].AddNDCsHttpRequest(download);
		        }
	        }
        }
        
        /// <summary>
        /// 添加批量下载(问题：只有URL类型有下载进度，其他都是一次性就成了)
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="ListResTasks"></param>
        /// <param name="progressAction"></param>
        /// <param name="progressType"></param>
        public void AddBatchDownLoad(string taskID, List<ResDownloadTask> ListResTasks, Action<float> progressAction,InterFaceType progressType)
        {
            // Unlike AddDownLoadObject, the caller builds the resource list, and progress is
            // reported as a single float through BatchDownLoadProgress.
            TaskItem downLoadTaskItem = new TaskItem(taskID);
            downLoadTaskItem.ResTasks = ListResTasks;
            downLoadTaskItem.GetProgress.InterfaceTypeGet = progressType;
            if (progressAction != null)
            {
                downLoadTaskItem.GetProgress.BatchDownLoadProgress = progressAction;
            }
            DownloadQueueMgr.Instance.AddDownLoadTask(taskID, downLoadTaskItem);
        }

        /// <summary>
        /// 当前类型里的某个资源的状态
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public string CheckResDownloadTaskStatus(string taskID, string id)
        {
	        TaskItem downTask =  FindDonwLoadTask(taskID);
	        // Returns the status name as text. The UnKnow name stands for both a missing task and
	        // a missing resource ID, so callers cannot tell these cases apart.
	        if (downTask==null) return ResDownloadStatus.UnKnow.ToString();
	        for (int i = 0; i < downTask.ResTasks.Count; i++)
	        {
		        // The first resource whose ID matches decides the result.
		        if (downTask.ResTasks[i].ID.CompareTo(id)==0)
		        {
			        return downTask.ResTasks[i].Status.ToString();
		        }
	        }
	        return ResDownloadStatus.UnKnow.ToString();
        }

		/// <summary>
		/// 查找下载任务
		/// </summary>
		/// <param name="taskID"></param>
		/// <returns></returns>
		public TaskItem FindDonwLoadTask(string taskID)
        {
            TaskItem findTaskItem = null;
            // A null or empty ID returns null at once, without taking the lock. Every other lookup
            // goes through locker.
            if (string.IsNullOrEmpty(taskID))
            {
                return findTaskItem;
            }

            lock (locker)
            {
                // The key check and the read happen under the same lock, so no DeleteDownLoadTask
                // call can remove the entry between them.
                if (mTaskItem.ContainsKey(taskID))
                {
                    return mTaskItem[taskID];
                }
            }
            
            return findTaskItem;
        }

        /// <summary>
        /// 修改任务队列
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="taskItem"></param>
        public void UpdateDownloadTasks(string taskID, TaskItem taskItem)
        {
            // Only replaces an entry that already exists; an unknown ID is ignored and never
            // added, so this cannot be used to register a task.
            if (string.IsNullOrEmpty(taskID))
            {
                return;
            }

            lock (locker)
            {
                if (!mTaskItem.ContainsKey(taskID))
                {
                    return;
                }

                mTaskItem[taskID] = taskItem;
            }
        }

        /// <summary>
        /// 外部调用单个页面的监听
        /// </summary>
        /// <param name="taskID"></param>
        public void SetProgressNull(string taskID)
        {
            // Clears only the single-resource progress callback. Batch, net-speed and status
            // listeners stay attached.
            TaskItem taskItem = FindDonwLoadTask(taskID);
            if (taskItem!=null)
            {
                taskItem.GetProgress.SingledownLoadProgress = null;
            }
        }
        
        /// <summary>
        /// logo对象类型
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="rate"></param>
        /// <param name="task"></param>
        public void SetTaskProgress(string taskID,float rate,out TaskItem task)
        {
            // The out parameter is null whenever the ID is empty or unknown; otherwise it is the
            // stored item, so the caller can avoid a second lookup.
            if (string.IsNullOrEmpty(taskID))
            {
                task = null;
                return;
            }
            TaskItem taskItem = FindDonwLoadTask(taskID);
            if (taskItem == null)
            {
                task = null;
                return;
            }

            // Rounds to two decimals, e.g. 0.456 becomes 0.46, before the value is stored or
            // reported.
            rate = (float) Math.Round(rate, 2);
            // The rate is stored in DataBytes.progress only for a SingleDownLoad task whose first
            // resource is a LOGO. For any other task it is only passed to the callback, and
            // GetTaskProgress does not change.
            if (taskItem.GetProgress.InterfaceTypeGet.CompareTo(InterFaceType.SingleDownLoad) == 0)
            {
                if (taskItem.ResTasks[0]!=null)
                {
                    if (taskItem.ResTasks[0].ResParamenterGet.resType.CompareTo(ResType.LOGO)==0)
                    {
                        taskItem.GetProgress.DataBytes.progress = rate;
                    }
                }
            }
            if (taskItem.GetProgress.SingledownLoadProgress != null)
            {
                // The DownloadProgress gets a lambda that returns the rounded rate captured here.
                DownloadProgress model = new DownloadProgress(()=>rate);
                taskItem.GetProgress.SingledownLoadProgress(model);
            }
            task = taskItem;
        }
        
        /// <summary>
        /// URL类型的更新totalData
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="totalBytes"></param>
        public void UpdateBatchProgressBytes(string taskID, double totalBytes)
        {
            if (string.IsNullOrEmpty(taskID))
            {
                return;
            }

            TaskItem taskItem = FindDonwLoadTask(taskID);
            if (taskItem == null)
            {
                return;
            }
            // The total is set only while it is still 0. Once UpdateBatchProgress or an earlier
            // call has set it, later totals are ignored.
            if (taskItem.GetProgress.DataBytes.totalDownloadedBytes==0)
            {
                taskItem.GetProgress.DataBytes.totalDownloadedBytes = totalBytes;
                // Listeners are notified only when the total was set by this call.
                taskItem.GetProgress.UpdateAddListenerProgress();
            }
        }

        /// <summary>
        /// 主进程里更新进度后，通知监听者(任务列表状态监听处理类、单个文件进度监听处理类、网速监听委托、下载监听委托)
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="taskItem"></param>
		public void UpdateAddListener(string taskID ,TaskItem taskItem = null)
        {
            // Passing taskItem skips the dictionary lookup. Status listeners are notified first,
            // then progress listeners.
            if (taskItem == null)
            {
                taskItem = FindDonwLoadTask(taskID);
            }
            if (taskItem == null)
            {
                return;
            }
            taskItem.UpdateListenerTaskStatus();
            taskItem.GetProgress.UpdateAddListenerProgress();
        }

        /// <summary>
        /// Records the byte count of one resource in a task, sums the counts of all its resources
        /// and reports the fraction of the task total through BatchDownLoadProgress and
        /// PreProgressAction.
        /// </summary>
        public void UpdateBatchProgress(string taskID, string id , double dataBytes, double allDatas, TaskItem taskItem = null)
        {
            if (string.IsNullOrEmpty(taskID))
            {
                return;
            }
            if (taskItem == null)
            {
                taskItem = FindDonwLoadTask(taskID);
            }
            if (taskItem == null)
            {
                return;
            }

            // Once progress has reached 1, per-resource counters are no longer updated.
            // downloadedBytes is set equal to the total and 1 is reported again, so late updates
            // cannot lower a finished task.
            if (taskItem.GetProgress.DataBytes.progress==1)
            {
                taskItem.GetProgress.DataBytes.downloadedBytes = taskItem.GetProgress.DataBytes.totalDownloadedBytes;
                taskItem.GetProgress.BatchDownLoadProgress?.Invoke(1);
                taskItem.GetProgress.PreProgressAction?.Invoke(taskItem.GetProgress.DataBytes);
                return;
            }
            
            //加锁确保线程同步，因为数据要叠加
            lock (dataLocker)
            {
                //先计算已下载好的数量
                double downloadedSum = 0;
                for (int i = 0; i < taskItem.ResTasks.Count; i++)
                {
                    // For a URL resource, a nonzero allDatas becomes the task total, but only if
                    // no total has been set yet. UpdateBatchProgressBytes can set it first.
                    if (taskItem.ResTasks[i].ResParamenterGet.resType.CompareTo(ResType.URL)==0 && allDatas!=0 && taskItem.GetProgress.DataBytes.totalDownloadedBytes==0)
                    {
                        taskItem.GetProgress.DataBytes.totalDownloadedBytes = allDatas;
                    }
                    // The matching resource stores the new count and is left out of the sum;
                    // dataBytes is added back below. This way the same update is never counted
                    // twice.
                    if (taskItem.ResTasks[i].ID.CompareTo(id) == 0)
                    {
                        taskItem.ResTasks[i].downloadedBytes = dataBytes; 
                    }
                    else
                    {
                        downloadedSum += taskItem.ResTasks[i].downloadedBytes;
                    }
                }

                // Example: the resources hold 100, 200 and 0 bytes, an update gives the third 50
                // and the total is 1000. The sum is 300, downloadedBytes becomes 350 and the rate
                // becomes 0.35.
                taskItem.GetProgress.DataBytes.downloadedBytes = downloadedSum+dataBytes;
                
                //计算进度
                double dataRate = 0;
                // With a total of 0, dataRate stays 0 and no division takes place.
                if (taskItem.GetProgress.DataBytes.totalDownloadedBytes.CompareTo(0) != 0)
                {
                    // The rate is capped at 1, so byte counts above the total still report 1.
                    dataRate = Math.Min((taskItem.GetProgress.DataBytes.downloadedBytes) / taskItem.GetProgress.DataBytes.totalDownloadedBytes,1);
                    // Rounding can finish a task early: 996 of 1000 bytes is 0.996, which rounds
                    // to 1, so the next call takes the completed branch above.
                    dataRate = Math.Round(dataRate,2);
                    // A rate of 0 is not stored, so the previous progress value stays, yet 0 is
                    // still passed to BatchDownLoadProgress below.
                    if (dataRate != 0)
                    {
                        taskItem.GetProgress.DataBytes.progress = dataRate;
                    }
                }

                taskItem.GetProgress.BatchDownLoadProgress?.Invoke((float) dataRate);
                taskItem.GetProgress.PreProgressAction?.Invoke(taskItem.GetProgress.DataBytes);
            }
        }
        
        /// <summary>
        /// 计算批量下载任务的进度(问题：此处是计算成功下载的个数/总数，这样效果是列表类型的，需要特殊对待)
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="successCount">批量下载成功的任务个数</param>
        /// <param name="totalCount">批量下载的总任务个数</param>
        /// <param name="taskItem">计算的任务项</param>
        public void UpdateBatchProgressBySpecial(string taskID, int successCount, int totalCount, TaskItem taskItem=null)
        {
            if (string.IsNullOrEmpty(taskID))
            {
                return;
            }
            if (taskItem == null)
            {
                taskItem = FindDonwLoadTask(taskID);
            }
            if (taskItem == null)
            {
                return;
            }
            
            // Progress here is based on counts of finished resources, not bytes. The rate comes
            // from ProgressCheck.DownLoadListProgress.
            float rate = ProgressCheck.DownLoadListProgress(successCount,totalCount);
            lock (dataLocker)
            {
                // Unlike the byte-based path, this stores the rate even when it is 0 and does not
                // invoke PreProgressAction.
                taskItem.GetProgress.DataBytes.progress = rate;
                taskItem.GetProgress.BatchDownLoadProgress?.Invoke(rate);
            }
        }

        public void DeleteDownLoadTask(string taskID)
        {
	        // Removing an unknown ID does nothing. taskID must not be null, because
	        // Dictionary.ContainsKey throws ArgumentNullException for a null key.
	        lock (locker)
	        {
		        if (mTaskItem.ContainsKey(taskID))
		        {
			        mTaskItem.Remove(taskID);
		        }
	        }
        }

        public void ClearDownLoadTask(string taskID)
        {
	        lock(locker)
	        {
		        // Empties the whole table under locker. No task is aborted here; AbortAllTasks
		        // does that separately.
		        mTaskItem.Clear();
	        }
        }

        public void AbortAllTasks()
        {
            // The lock is held for the whole loop, so the table cannot change while tasks are
            // being aborted.
            lock (locker)
            {
                foreach (var taskItem in mTaskItem)
                {
                    // Only tasks in Request or Continue with at least one resource are aborted.
                    // Their status is not changed by this method.
                    if ((taskItem.Value.Status.CompareTo(ResDownloadStatus.Continue) == 0 || taskItem.Value.Status.CompareTo(ResDownloadStatus.Request) == 0) && taskItem.Value.ResTasks.Count > 0)
                    {
                        taskItem.Value.AbortTaskItem();
                    }
                }
            }
        }
        
        /// <summary>
        /// 获取当前任务的状态
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="taskItem"></param>
        /// <returns></returns>
        public ResDownloadStatus GetTaskStatus(string taskID, TaskItem taskItem = null)
        {
            // Returns UnKnow when the task is missing, the same value an item can hold itself.
            if (taskItem == null)
            {
                taskItem = FindDonwLoadTask(taskID);
            }
            if (taskItem == null)
            {
                return ResDownloadStatus.UnKnow;
            }
            return taskItem.Status;
        }
        
        /// <summary>
        /// 改变当前任务项的状态
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="state"></param>
        /// <param name="isChangeDirectly">直接无条件修改状态（主要用于成功状态修改）</param>
        /// <param name="taskItem"></param>
		public void ChangeTaskState(string taskID, ResDownloadStatus state,bool isChangeDirectly, TaskItem taskItem = null)
        {
            // Passing taskItem skips the lookup. A missing task is ignored without notifying
            // anyone.
            if (taskItem == null)
            {
                taskItem = FindDonwLoadTask(taskID);
            }
            if (taskItem == null)
            {
                return;
            }

            // The direct path always applies the state, after first marking progress complete
            // through SuccessProgress. Only progress listeners are notified on this path, not
            // status listeners.
            if (isChangeDirectly)
            {
                taskItem.GetProgress.SuccessProgress();
                taskItem.ChangeTaskItem(state);
                taskItem.GetProgress.UpdateAddListenerProgress();
                return;
            }
            // Otherwise a change applies only to a task in Request or Continue. For example,
            // asking a paused task to become Failded leaves it in Pause, but both kinds of
            // listener are still notified with the unchanged state.
            switch (GetTaskStatus(taskID, taskItem))
            {
                case ResDownloadStatus.Request:
                case ResDownloadStatus.Continue:
                    taskItem.ChangeTaskItem(state);
                    break;
            }

            taskItem.UpdateListenerTaskStatus();
            taskItem.GetProgress.UpdateAddListenerProgress();
        }

        /// <summary>
        /// 获取任务的进度
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="taskItem"></param>
        /// <returns></returns>
        public double GetTaskProgress(string taskID, TaskItem taskItem = null)
        {
            // Returns 0 both for a missing task and for a task that has made no progress.
            if (taskItem == null)
            {
                taskItem = FindDonwLoadTask(taskID);
            }

            if (taskItem == null)
            {
                return 0;
            }

            return taskItem.GetProgress.DataBytes.progress;
        }
        
        /// <summary>
        /// 终止当前任务
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="stopSuccessAction"></param>
        public void DownloadTaskStop(string taskID, Action<bool> stopSuccessAction)
        {
            // An unknown ID reports false through the callback and logs a message; the status of
            // other tasks is not touched.
            TaskItem taskItem = FindDonwLoadTask(taskID);
            if (taskItem == null)
            {
                stopSuccessAction?.Invoke(false);
                MyDebug.Log("传入的TaskID在内部下载任务队列找不到指定任务", LogType.None);
                return;
            }
            switch (taskItem.Status)
            {
                case ResDownloadStatus.Request:
                case ResDownloadStatus.Pause:
                case ResDownloadStatus.Continue:
                    // A stop resets progress to 0, sets the status to Stop before the abort runs,
                    // and then clears the item's cached requests through ClearCsCache. A paused
                    // task can be stopped too.
                    taskItem.GetProgress.DataBytes.progress = 0;
                    taskItem.ChangeTaskItem(ResDownloadStatus.Stop);
                    taskItem.AbortTaskItem();
                    taskItem.ClearCsCache();
                    stopSuccessAction?.Invoke(true);
                    break;
                case ResDownloadStatus.UnKnow:
                case ResDownloadStatus.Stop:
                case ResDownloadStatus.Success:
                case ResDownloadStatus.Failded:
                    // Tasks that are already finished, stopped or unknown are left as they are,
                    // and the callback gets false.
                    stopSuccessAction?.Invoke(false);
                    break;
            }
        }

        /// <summary>
        /// 暂停当前任务
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="stopSuccessAction"></param>
        public void DownLoadTaskPause(string taskID, Action<bool> stopSuccessAction)
        {
            TaskItem taskItem = FindDonwLoadTask(taskID);
            if (taskItem == null)
            {
                stopSuccessAction?.Invoke(false);
                MyDebug.Log("传入的TaskID在内部下载任务队列找不到指定任务", LogType.None);
                return;
            }
            switch (taskItem.Status)
            {
                case ResDownloadStatus.Request:
                case ResDownloadStatus.Continue:
                    
                    // Unlike a stop, a pause keeps the progress and does not call ClearCsCache, so
                    // DownLoadTaskContinue can report the progress kept at the pause.
                    taskItem.ChangeTaskItem(ResDownloadStatus.Pause);
                    taskItem.AbortTaskItem();
                    stopSuccessAction?.Invoke(true);
                    break;
                case ResDownloadStatus.UnKnow:
                case ResDownloadStatus.Stop:
                case ResDownloadStatus.Pause:
                case ResDownloadStatus.Success:
                case ResDownloadStatus.Failded:
                    // A task can be paused only while in Request or Continue. Pausing an already
                    // paused task reports false.
                    stopSuccessAction?.Invoke(false);
                    break;
            }
        }
        
        /// <summary>
        /// 继续当前下载任务
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="error">若返回为null则可以进行继续操作</param>
        /// <param name="data">此参数是输出目前的下载进度信息（用于暂停后恢复下载时，需要立刻展示进度）</param>
        public TaskItem DownLoadTaskContinue(string taskID, out string error, out ProgressData data)
        {
            TaskItem taskItem = FindDonwLoadTask(taskID);
            // data is always a new ProgressData. It stays empty when the task is missing and is
            // filled from DataBytes whenever the task exists, even if the task cannot continue.
            data = new ProgressData();
            if (taskItem == null)
            {
                error = "找不到此GUID对应的任务";
                return null;
            }

            // An empty string, not null, marks success.
            string errorText = "";
            switch (taskItem.Status)
            {
                // Only a paused task can continue. In this case the returned item is non-null,
                // error is an empty string and data holds the progress kept at the pause.
                case ResDownloadStatus.Pause:
                    data.progress = taskItem.GetProgress.DataBytes.progress;
                    data.totalDownloadedBytes = taskItem.GetProgress.DataBytes.totalDownloadedBytes;
                    data.downloadedBytes = taskItem.GetProgress.DataBytes.downloadedBytes;
                    // Only the status changes to Continue; no download request is started here.
                    taskItem.ChangeTaskItem(ResDownloadStatus.Continue);
                    break;
                case ResDownloadStatus.UnKnow:
                case ResDownloadStatus.Request:
                case ResDownloadStatus.Stop:
                case ResDownloadStatus.Continue:
                case ResDownloadStatus.Success:
                case ResDownloadStatus.Failded:
                    data.progress = taskItem.GetProgress.DataBytes.progress;
                    data.totalDownloadedBytes = taskItem.GetProgress.DataBytes.totalDownloadedBytes;
                    data.downloadedBytes = taskItem.GetProgress.DataBytes.downloadedBytes;
                    // The message includes the current status. The returned item is null, so the
                    // caller has to check both the return value and error.
                    errorText = "当前任务状态为：" + taskItem.Status + " 不能再改变成《 Continue 》状态";
                    taskItem = null;
                    break;
            }

            error = errorText;
            return taskItem;
        }
        
        /// <summary>
        /// 添加任务进度监听
        /// </summary>
        /// <param name="taskID">任务ID</param>
		/// <param name="callbask">进度回调</param>
		/// <returns>添加是否成功</returns>
        public bool AddProgressListener(string taskID, Action<ProgressData> callbask)
        {
            TaskItem taskItem = FindDonwLoadTask(taskID);
            // A null callback also counts as failure, and so does a missing task: the method
            // returns false, and a non-null callback gets an empty ProgressData.
            if (taskItem == null || callbask == null)
            {
                MyDebug.Log("传入的任务ID在任务管理器中找不到", LogType.Warning);
                ProgressData model = new ProgressData();
                callbask?.Invoke(model);
                return false;
            }
            // Only one progress listener is kept. If one is already set, the new callback is not
            // stored, but it still gets the immediate value below and the method returns true.
            if (taskItem.GetProgress.AddProgressListener == null)
            {
                taskItem.GetProgress.AddProgressListener = callbask;
            }
            switch (GetTaskStatus(taskID, taskItem))
            {
                // Running tasks get nothing now; they report later through
                // UpdateAddListenerProgress.
                case ResDownloadStatus.Request:
                case ResDownloadStatus.Continue:
                    break;
                // Stopped, paused or finished tasks report their current DataBytes at once, since
                // they may never send another update.
                case ResDownloadStatus.Stop:
                case ResDownloadStatus.Pause:
                case ResDownloadStatus.Success:
                    callbask?.Invoke(taskItem.GetProgress.DataBytes);
                    break;
                case ResDownloadStatus.UnKnow:
                // UnKnow and Failded tasks report an empty ProgressData rather than whatever
                // partial progress was recorded.
                case ResDownloadStatus.Failded:
                    ProgressData model = new ProgressData();
                    
                    callbask?.Invoke(model);
                    break;
            }
            return true;
        }
        
        /// <summary>
        /// 移除任务进度监听
        /// </summary>
        /// <param name="taskID">任务ID</param>
        /// <returns>是否成功移除</returns>
        public bool RemoveProgressListener(string taskID)
        {
            TaskItem taskItem =  FindDonwLoadTask(taskID);
            if (taskItem==null)
            {
                MyDebug.Log("传入的任务ID在任务管理器中找不到", LogType.Warning);
                return false;
            }
            // Returns true only if a listener was actually removed; false means none was set.
            if (taskItem.GetProgress.AddProgressListener != null)
            {
                taskItem.GetProgress.AddProgressListener = null;
                return true;
            }
            return false;
        }
		
        /// <summary>
        /// 添加任务状态更新监听
        /// </summary>
        /// <param name="taskID">任务ID</param>
		/// <param name="callbask">状态回调</param>
		/// <returns>添加是否成功</returns>
        public bool AddTaskStatusUpdateListener(string taskID, Action<ResDownloadStatus> callbask)
        {
            TaskItem taskItem = FindDonwLoadTask(taskID);
            // On failure the callback, if any, gets UnKnow, matching what GetTaskStatus returns
            // for a missing task.
            if (taskItem == null || callbask == null)
            {
                callbask?.Invoke(ResDownloadStatus.UnKnow);
                MyDebug.Log("传入的任务ID在任务管理器中找不到", LogType.Warning);
                return false;
            }

            // As with progress, only the first status listener is stored. A later callback gets
            // the immediate status but is not kept.
            if (taskItem.AddTaskStatusListener == null)
            {
                taskItem.AddTaskStatusListener = callbask;
            }
            switch (GetTaskStatus(taskID, taskItem))
            {
                case ResDownloadStatus.Request:
                case ResDownloadStatus.Continue:
                    break;
                case ResDownloadStatus.Stop:
                case ResDownloadStatus.Pause:
                case ResDownloadStatus.Success:
                // Tasks in Stop, Pause, Success or Failded report their status at once. Running
                // and UnKnow tasks report nothing until their status changes.
                case ResDownloadStatus.Failded:
                    callbask?.Invoke(taskItem.Status);
                    break;
                case ResDownloadStatus.UnKnow:
                    break;
            }
            return true;
        }

        /// <summary>
        /// 移除任务状态更新监听
        /// </summary>
        /// <param name="taskID">任务ID</param>
        /// <returns>是否成功移除</returns>
        public bool RemoveTaskStatusUpdateListener(string taskID)
        {
            TaskItem taskItem =  FindDonwLoadTask(taskID);
            if (taskItem==null)
            {
                MyDebug.Log("传入的任务ID在任务管理器中找不到", LogType.Warning);
                return false;
            }
            // Returns false when no status listener was set.
            if (taskItem.AddTaskStatusListener != null)
            {
                taskItem.AddTaskStatusListener = null;
                return true;
            }
            return false;
        }
    
        /// <summary>
        /// 获取任务ItemInfo
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        public TaskResult GetTaskInfo(string taskID)
        {
            // A missing task yields a default TaskResult rather than null, so callers never need a
            // null check on the result.
            TaskResult taskResult = new TaskResult();
            TaskItem taskItem = FindDonwLoadTask(taskID);
            if (taskItem==null)
            {
                MyDebug.Log("传入的任务ID在任务管理器中找不到", LogType.Warning);
                return taskResult;
            }
            taskResult.TaskProgress = taskItem.GetProgress.DataBytes;
            taskResult.TaskState = taskItem.Status;
            return taskResult;

        }
        
        /// <summary>
        /// 添加网速监听
        /// </summary>
        /// <param name="taskID">任务ID</param>
        /// <param name="callBack">网速回调</param>
		/// <returns>添加是否成功</returns>
        public bool AddNetSpeedUpdateListener(string taskID, Action<double> callBack)
        {
            var taskItem = FindDonwLoadTask(taskID);
            if (taskItem == null||callBack == null)
            {
                MyDebug.Log("传入的任务ID在任务管理器中找不到", LogType.Warning);
                callBack?.Invoke(0);
                return false;
            }
            // The status check runs only when no listener is attached yet. If one is already set,
            // the call returns true without storing callBack and without invoking it.
            if (taskItem.GetProgress.AddNetSpeedListener == null)
            {
                // Failded, Stop and Success tasks will report no further speed, so the callback
                // gets 0 at once and is not stored. Pause, Request, Continue and UnKnow tasks
                // accept the listener.
                if (taskItem.Status.CompareTo(ResDownloadStatus.Failded) == 0
                    || taskItem.Status.CompareTo(ResDownloadStatus.Stop) == 0 ||
                    taskItem.Status.CompareTo(ResDownloadStatus.Success) == 0)
                {
                    callBack?.Invoke(0);
                    return false;
                }

                taskItem.GetProgress.AddNetSpeedListener = callBack;
            }

            return true;
        }
        
        /// <summary>
        /// 移除任务网速监听
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        public bool RemoveNetSpeedListener(string taskID)
        {
            var taskItem = FindDonwLoadTask(taskID);
            if (taskItem == null) 
            {
                MyDebug.Log("传入的任务ID在任务管理器中找不到", LogType.Warning);
                return false;
            }
            // Returns true only if a net-speed listener was attached and is now cleared.
            if (taskItem.GetProgress.AddNetSpeedListener != null) 
            {
                taskItem.GetProgress.AddNetSpeedListener = null;
                return true;
            }
            return false;
        }
    }
}

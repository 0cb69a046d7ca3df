/*
 * Holds the state behind a download task. TaskItem groups the ResDownloadTask entries for one task
 * id and tracks their shared status. It also owns a ProgressGet that reports byte progress and
 * network speed to listeners. A TaskItem subscribes its speed updater to the shared NetSpeedTask
 * event when built and unsubscribes once ChangeTaskItem moves it to a finished status. Items never
 * moved to such a status stay attached to that event. TaskResult and ProgressData are the values
 * callers can read.
 */
using System.Collections.Generic;

namespace GarreLor
{
    /// <summary>
    /// 任务数据实体定义
    /// </summary>
    public class TaskResult
    {
        public ResDownloadStatus TaskState;
        public ProgressData TaskProgress;
        public TaskResult()
        {
            TaskState = ResDownloadStatus.UnKnow;
            TaskProgress = new ProgressData();
        }
    }

    /// <summary>
    ///  单个下载列表任务
    /// </summary>
    internal class ResDownloadTask
    {
        public double downloadedBytes;
        public ResDownloadStatus Status;
        public string ID;
        private SolvaRel.Io.Files.IDownload _download;
        public ResParameter ResParamenterGet;
        /// <summary>
        /// A new entry starts in Request status, with zero bytes and an empty parameter set.
        /// </summary>
        public ResDownloadTask(string id)
        {
            ID = id;
            Status = ResDownloadStatus.Request;
            ResParamenterGet = new ResParameter();
            downloadedBytes = 0.0;
        }

        public void UpdateResDownloadStatus(ResDownloadStatus newStatu)
        {
            Status = newStatu;
        }

        /// <summary>
        /// Keeps only the latest download handle. A second call replaces the first, and abort or
        /// cache clearing act only on the kept one.
        /// </summary>
        public void AddNDCsHttpRequest(SolvaRel.Io.Files.IDownload download)
        {
            _download = download;
        }

        public void AbortNDCsHttpRequest()
        {
            // Does nothing when no handle has been attached yet.
            _download?.Abort();
        }

        public void ClearCsCache()
        {
            _download?.ClearCache();
        }
    }

    /// <summary>
    /// 可外部用于查看的进度数据
    /// </summary>
    public class ProgressData
    {
        /// <summary>
        /// Byte count seen at the previous GetSecondBytes call, used as the base for the next
        /// difference.
        /// </summary>
        internal double oldDatas = 0.0f;
        internal double everySecondDatas = 0.0f;

        public double downloadedBytes;

        public double totalDownloadedBytes;

        public double progress;

        public ProgressData()
        {
            downloadedBytes = 0.0;
            totalDownloadedBytes = 0.0;
            progress = 0.0;
        }
        /// <summary>
        /// Returns the bytes gained since the last call and moves the base forward. For example,
        /// downloadedBytes 5000 after a base of 3000 gives 2000, and the base becomes 5000. A first
        /// call returns the full count.
        /// </summary>
        internal double GetSecondBytes()
        {
            everySecondDatas = downloadedBytes - oldDatas;
            oldDatas = downloadedBytes;
            return everySecondDatas;
        }
    }
    /// <summary>
    /// 进度出发目标 已经添加的监听
    /// </summary>
    internal class ProgressGet
    {
        public InterFaceType InterfaceTypeGet;

        public ProgressData DataBytes;

        public System.Action<DownloadProgress> SingledownLoadProgress;
        public System.Action<ProgressData> PreProgressAction;

        public System.Action<float> BatchDownLoadProgress;
        public System.Action<ProgressData> AddProgressListener;
        public System.Action<double> AddNetSpeedListener;
        private double datas = 0;
        public ProgressGet()
        {
            DataBytes = new ProgressData();
        }

        public void UpdateAddListenerProgress()
        {
            AddProgressListener?.Invoke(DataBytes);
        }

        /// <summary>
        /// When the total is still zero, the downloaded count is left as it is, but progress
        /// becomes 1.0 either way.
        /// </summary>
        public void SuccessProgress()
        {
            if (DataBytes.totalDownloadedBytes != 0.0)
            {
                DataBytes.downloadedBytes = DataBytes.totalDownloadedBytes;
            }
            DataBytes.progress = 1.0;
        }
        /// <summary>
        /// Runs on each NetSpeedTask event while the owning TaskItem is subscribed, reporting the
        /// byte difference to the speed listener.
        /// </summary>
        public void UpdateNetSpeedProgress()
        {
            datas = DataBytes.GetSecondBytes();

            AddNetSpeedListener?.Invoke(datas);

            datas = 0.0f;
        }
    }
    /// <summary>
    /// 下载列表，对一个ID 的下载数据实体
    /// </summary>

    internal class TaskItem
    {
        public ResDownloadStatus Status;

        public string TaskID;

        public List<ResDownloadTask> ResTasks;

        public ProgressGet GetProgress;

        public System.Action<ResDownloadStatus> AddTaskStatusListener;
       
        public TaskItem(string taskID)
        {
            TaskID = taskID;
            Status = ResDownloadStatus.Request;
            ResTasks = new List<ResDownloadTask>();

            GetProgress = new ProgressGet();
            // Subscribes on creation. RemoveEventThing removes the handler on a finished status,
            // so the shared event stops calling this item.
            NetSpeedTask.Instance.UpdateNetSpeedEvent += GetProgress.UpdateNetSpeedProgress;
        }

        public void AbortTaskItem()
        {
            for (int i = 0; i < ResTasks.Count; i++)
            {
                ResTasks[i].AbortNDCsHttpRequest();
            }
        }

        /// <summary>
        /// Listeners see the new status before the speed subscription is removed.
        /// </summary>
        public void ChangeTaskItem(ResDownloadStatus  status)
        {
            Status = status;
            AddTaskStatusListener?.Invoke(Status);

            RemoveEventThing();
        }

        public void RemoveEventThing()
        {
            // UnKnow, Stop, Success and Failded end speed reporting. Request and any other status
            // keep it running.
            switch (Status)
            {
                case ResDownloadStatus.UnKnow:
                case ResDownloadStatus.Stop:
                case ResDownloadStatus.Success:
                case ResDownloadStatus.Failded:
                    NetSpeedTask.Instance.UpdateNetSpeedEvent -= GetProgress.UpdateNetSpeedProgress;
                    break;
            }
        }

        public void UpdateListenerTaskStatus()
        {
            AddTaskStatusListener?.Invoke(Status);
        }
        public void ClearCsCache()
        {
            for (int i = 0; i < ResTasks.Count; i++)
            {
                ResTasks[i].ClearCsCache();
            }
        }
    }
}

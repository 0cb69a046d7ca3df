/*
 * Reports download progress to callers and updates task state in DownloadQueueMgr.
 * ProgressSingleGet marks a task failed or succeeded from its error message and reports 0 or 1.
 * ProgressBatchGet stores a ratio on the task and settles its state only when a finish marker is
 * passed. CoverageType holds the default coverage id that LogoModel uses.
 */
using System;

namespace GarreLor
{
    class ProgressCheck
    {

        internal static void ProgressSingleGet(Action<DownloadProgress> progressAction, string errmsg, string taskID)
        {
            TaskItem task = DownloadQueueMgr.Instance.FindDonwLoadTask(taskID);
            DownloadProgress progress = null;
            if (!string.IsNullOrEmpty(errmsg))
            {
                DownloadQueueMgr.Instance.ChangeTaskState(taskID, ResDownloadStatus.Failded, false, task);
                progress = new DownloadProgress(() =>
                {
                    return 0;
                });
            }
            else
            {
                DownloadQueueMgr.Instance.ChangeTaskState(taskID, ResDownloadStatus.Success, true, task);
                progress = new DownloadProgress(() =>
                {
                    return 1;
                });
            }

            if (progressAction != null)
            {
                // An interrupted task is still marked failed above but gets no callback, so the
                // caller is not notified for it.
                if (!string.IsNullOrEmpty(errmsg) && errmsg.CompareTo("下载任务中断") == 0)
                {
                    return;
                }
                progressAction(progress);
            }

        }

        internal static void ProgressBatchGet(Action<float> progressAction, int successCount, int totalCount, string taskID, string isFinish = "")
        {
            TaskItem task = DownloadQueueMgr.Instance.FindDonwLoadTask(taskID);
            var process = DownLoadListProgress(successCount, totalCount);
            if (task != null)
            {
                // A zero ratio does not overwrite the stored progress, so e.g. 0 of 5 leaves the
                // earlier value in place.
                if (process != 0.00f)
                {
                    task.GetProgress.DataBytes.progress = process;
                }
            }


            // Any non-empty isFinish ends the task. It succeeds only when successCount equals
            // totalCount, so e.g. 4 of 5 finishes as Failded.
            if (!string.IsNullOrEmpty(isFinish))
            {
                if (successCount.CompareTo(totalCount) == 0)
                {
                    DownloadQueueMgr.Instance.ChangeTaskState(taskID, ResDownloadStatus.Success, true, task);

                }
                else
                {
                    DownloadQueueMgr.Instance.ChangeTaskState(taskID, ResDownloadStatus.Failded, false, task);
                }
            }


            if (progressAction != null)
            {
                progressAction(process);
            }
        }

        public static float DownLoadListProgress(int existFiles, int totalFiles)
        {
            float exist = existFiles;
            float total = totalFiles;
            if (total < 1)
            {
                return 0;
            }

            // For example, 2 of 3 gives 0.6667, rounded to 0.67, and 7 of 5 is capped at 1; a
            // total below 1 has already returned 0 before any division.
            float ratio = Math.Min(exist / total, 1f);
            return (float)System.Math.Round(ratio, 2);
        }
    }

    /// <summary>
    /// 覆盖域类型
    /// </summary>
    public class CoverageType
    {
        /// <summary>
        /// 云端获取的Logo类型
        /// </summary>
        public const string ORG_ND = "00000000-0000-0000-0000-000000000000";
    }
}

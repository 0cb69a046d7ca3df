/*
 * Starts file downloads to a local path through the file requester taken from the context, and
 * reports each download's outcome to the caller and to the download queue manager. Download checks
 * the url, builds a resource request and starts it. It then attaches finish, progress and abort
 * callbacks to the returned handle. The caller's finished delegate gets an empty string on success
 * and a message text otherwise. One shared instance is built from Context.Instance when the type
 * is first used.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using SolvaRel.Io.Files;
using SolvaRel.Main;

namespace SolvaRel.Service
{
    internal class CSService
    {
        /// <summary>
        /// Resolved once in the constructor; every download and the thread limit go through this
        /// one requester.
        /// </summary>
        private readonly IFileRequester _fileRequester;

        /// <summary>
        /// Private, so the class is only reached through Instance.
        /// </summary>
        private CSService(IContext context)
        {
            _fileRequester = context.GetService<IFileRequester>();
        }

        public void SetDownloadThreadMax(int value)
        {
            _fileRequester.SetDownloadThreadMax(value);
        }

        /// <summary>
        /// Returns null after reporting the empty url through finished; otherwise returns the
        /// started download with its callbacks already attached.
        /// </summary>
        public IDownload Download(GarreLor.DownloadInfo info, string localPath, Action<string> finished)
        {
            // Checked before the Uri constructor, which throws on an empty url; a url that cannot
            // be parsed still throws there.
            if (string.IsNullOrEmpty(info.Url))
            {
                finished("url is Empty");
                return null;
            }
            var uri = new Uri(info.Url);

            var req = new ResourceRequest
            {
                Address = uri,
                LocalFilePath = localPath
            };
            var download = _fileRequester.RequestAsync(req);
            // The callbacks are set on the handle before it is handed back to the caller.
            RegisterDownloadEvent(info, localPath, finished, download);
            return download;
        }

        /// <summary>
        /// 注册下载任务的完成、进度与中断事件。
        /// </summary>
        /// <param name="info"></param>
        /// <param name="localPath"></param>
        /// <param name="finished"></param>
        /// <param name="download"></param>
        private static void RegisterDownloadEvent(GarreLor.DownloadInfo info, string localPath,
            Action<string> finished, IDownload download)
        {
            // These locals are captured by all three closures, so each download keeps its own
            // state. oldBytes holds the last reported count, so numBytes is the growth since then:
            // reports of 1000 and then 2500 give 1000 and 1500.
            var isDone = false;
            int oldBytes = 0, newBytes = 0, numBytes = 0;
            download.OnFinished = (result, errorMsg) =>
            {
                if (result)
                {
                    // Set first, so progress reports that arrive after success are ignored by
                    // OnProgress.
                    isDone = true;
                    var fileInfo = new FileInfo(localPath);
                    finished(string.Empty);
                    // On success the task progress is forced to 1, and the batch progress uses the
                    // file's length as both the downloaded and the total size.
                    GarreLor.DownloadQueueMgr.Instance.SetTaskProgress(info.TaskID, 1, out var updateItem);
                    GarreLor.DownloadQueueMgr.Instance.UpdateBatchProgress(info.TaskID, info.Id, fileInfo.Length, fileInfo.Length, updateItem);
                    GarreLor.DownloadQueueMgr.Instance.UpdateAddListener(info.TaskID, updateItem);
                    download.ClearCache();
                }
                else
                {
                    finished(errorMsg);
                }
            };
            download.OnProgress = (downloaded, downloadLength) =>
            {
                if (isDone) return;
                GarreLor.TaskItem item = null;
                // Only a count from 0 up to but not including the total updates speed and task
                // progress. A full or negative count leaves item null, but batch progress is still
                // reported.
                if (downloaded >= 0 && downloaded < downloadLength)
                {
                    newBytes = downloaded;
                    numBytes = newBytes - oldBytes;
                    oldBytes = newBytes;
                    GarreLor.NetSpeedCalculate.Instance.GetNetSize(numBytes);
                    var progress = Math.Min((float)downloaded / downloadLength, 1.0f);
                    // Rounded to two places, so 1234 of 5000 bytes gives 0.2468, which becomes
                    // 0.25.
                    progress = (float)Math.Round(progress, 2);
                    GarreLor.DownloadQueueMgr.Instance.SetTaskProgress(info.TaskID, progress, out item);
                }
                GarreLor.DownloadQueueMgr.Instance.UpdateBatchProgress(info.TaskID, info.Id, downloaded, downloadLength, item);
                GarreLor.DownloadQueueMgr.Instance.UpdateAddListener(info.TaskID, item);
            };
            download.OnAbort = () =>
            {
                // An abort is reported to the caller like a failure, with a fixed message.
                finished("下载任务中断");
            };
        }

        public static CSService Instance { get; } = new CSService(Context.Instance);
    }
}

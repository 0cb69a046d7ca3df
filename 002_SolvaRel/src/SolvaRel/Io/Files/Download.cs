/*
 * Adapts a download run by NDCSModule to the IDownload interface. Send asks the module for a new
 * request to DownloadedPath in the NDHttpClientFileRequester temp folder, wiring its finish,
 * progress and abort callbacks to OnFinished, OnProgress and OnAbort. Pause remembers the request
 * it stops, so that request's abort callback is not reported as an abort, and Continue sends a new
 * request. ClearCache and Abort act on the current Request, so Send must have run first.
 */
using System;
using System.Collections;
using HTTPClient.Module;
using HTTPModule;

namespace SolvaRel.Io.Files
{
    internal class Download : IDownload
    {
        public Download(Uri requestAddress, string requestLocalFilePath)
        {
            Address = requestAddress;
            DownloadedPath = requestLocalFilePath;
        }

        public NDCsHttpRequest Request { get; set; }
        public Action<IDownload> OnDownloaded { get; set; }
        public Uri Address { get; }
        public string DownloadedPath { get; }
        public string Error { get; private set; }

        public Action<bool, string> OnFinished { get; set; }
        public Action<int, int> OnProgress { get; set; }
        public Action OnAbort { get; set; }

        private NDCsHttpRequest _pausedRequest;

        public void ClearCache()
        {
            this.Request.ClearCache();
        }

        public void Abort()
        {
            this.Request.Abort();
        }

        /// <summary>
        /// Stops the request but keeps its temp file, so Continue resumes from it. Unlike Abort, it
        /// raises no OnAbort.
        /// </summary>
        public void Pause()
        {
            _pausedRequest = this.Request;
            this.Request.Abort();
        }

        public void Continue()
        {
            Send();
        }

        /// <summary>
        /// In coroutine form, it sends and then yields each frame until that request reports done.
        /// It holds the request from this call, so a later Send does not change what it waits on.
        /// </summary>
        public IEnumerator SendRequest()
        {
            Send();
            var request = this.Request;
            while (!request.IsDone)
                yield return null;
        }

        /// <summary>
        /// Sends the request again, as NDHttpClientFileRequester does; it resumes from the temp file
        /// that an earlier request to the same path left.
        /// </summary>
        public void Send()
        {
            this.Request = NDCSModule.Instance.Download(DownloadedPath, Address, OnDownloadFinish, OnDownloadProgress, OnDownloadAbort, true, NDHttpClientFileRequester.TempPath);
        }

        /// <summary>
        /// A null response counts as a failure with its own message. Otherwise success follows
        /// response.IsSuccess, and a failure puts the status code into the error text.
        /// </summary>
        public void OnDownloadFinish(NDHttpRequest request, NDHttpResponse response)
        {
            string error = string.Empty;
            bool success = false;
            if (response != null)
            {
                if (!response.IsSuccess)
                {
                    GarreLor.MyDebug.Log($"此Url有问题：{request.CurrentUri}", GarreLor.LogType.Error);
                    error = $"下载请求出错，错误代码：{response.StatusCode}";
                }
                success = response.IsSuccess;
            }
            else
            {
                error = "下载请求超时，回调为空";
            }

            Error = error;
            OnFinished?.Invoke(success, error);
        }

        public void OnDownloadProgress(NDHttpRequest request, int downloaded, int downloadLength)
        {
            OnProgress?.Invoke(downloaded, downloadLength);
        }

        public void OnDownloadAbort(NDHttpRequest request)
        {
            // Only the request stopped by Pause is filtered out. An abort of any other request,
            // including a later one, raises OnAbort.
            if (request != _pausedRequest) OnAbort?.Invoke();
        }
    }
}

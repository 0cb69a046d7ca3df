/*
 * Downloads one URI asynchronously with UniTask, appending into a GUID-named temp file under
 * persistent data and then moving it to DownloadedPath. One attempt downloads with a Range that
 * starts at the cached length, runs the overridable post-download hook, and moves the file.
 * UniTask feeds progress back through Report, which maps it onto the part left after any earlier
 * retry. When the value stays unchanged past a random cool-down, Report cancels the token to force
 * a retry, up to five times before progress moves again. Pause, Abort and Continue share the same
 * cancellation source and IsDone flag: a cancel ends the send, and _isDeleteCache decides whether
 * the partial file survives.
 */
using System;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using SolvaRel.Common;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace SolvaRel.Io.Files
{
    internal class DefaultFileDownloaderAsync : IDownloadAsync, IProgress<float>
    {
        public Action<IDownloadAsync, float> OnProgressChanged { get; set; }
        /// <summary>
        /// Derived downloaders can reach this path, for example in OnTempFileDownloaded before the
        /// move.
        /// </summary>
        protected readonly string TempFilePath;

        public Uri Address { get; }
        public string DownloadedPath { get; set; }
        public bool IsDone { get; private set; }

        private readonly string _downloadedDirectory;
        /// <summary>
        /// This uses the int overload of Random.Range, so the stall limit is 8, 9, 10 or 11
        /// seconds, fixed for each instance.
        /// </summary>
        private readonly float _retryColdTime = UnityEngine.Random.Range(8, 12);
        private float _retryTrigTime;
        private bool _isDeleteCache;
        private bool _retrying;
        private float _progress;
        /// <summary>
        /// Holds the fraction reached when the last retry began. Report scales new progress from
        /// this value up to 1.
        /// </summary>
        private float _progressBeforeRetry;
        private const int RetryCount = 5;
        private int _retryCount = RetryCount;
        /// <summary>
        /// Retry, Pause and Abort cancel this source. Retry and Continue replace it with a new
        /// source for the next attempt.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();
        private readonly Action<IDownloadAsync, float> _progressCallback;

        public DefaultFileDownloaderAsync(
            Uri address, string downloadedPath,
            Action<IDownloadAsync, float> progressCallbackCallback = null)
        {
            if (address == null) throw new ArgumentNullException("address");
            if (string.IsNullOrEmpty(downloadedPath)) throw new ArgumentNullException("downloadedPath");

            _progressCallback = progressCallbackCallback;
            Address = address;
            DownloadedPath = downloadedPath;
            // This is the shared persistent Temp folder, not the folder of DownloadedPath.
            _downloadedDirectory = Path.Combine(Application.persistentDataPath, "Temp");
            if (string.IsNullOrEmpty(_downloadedDirectory))
                throw new ArgumentException($"路径错误：{downloadedPath}", nameof(downloadedPath));

            TempFilePath = Path.Combine(_downloadedDirectory, GetTempFileName());
        }

        private string GetTempFileName()
        {
            // The destination's extension is kept on the temp name, so a .png destination gets a
            // temp file named as a GUID plus .png.
            return Guid.NewGuid() + Path.GetExtension(DownloadedPath);
        }

        /// <summary>
        /// A cancel is swallowed, and it deletes the temp file only when Abort asked for it. Any
        /// other exception deletes the file and is rethrown. In every case IsDone becomes true,
        /// which Pause, Abort and DownloadCenterAsync wait on.
        /// </summary>
        public async UniTask SendRequestAsync()
        {
            try
            {
                await SendRequestAsyncOnce();
            }
            catch (OperationCanceledException)
            {
                if (_isDeleteCache)
                    ClearTempFile();
            }
            catch (Exception)
            {
                ClearTempFile();
                throw;
            }
            finally
            {
                IsDone = true;
            }
        }

        private async UniTask SendRequestAsyncOnce()
        {
            try
            {
                ResetRetry();
                await SendRequestAsyncInternal();
            }
            catch (OperationCanceledException)
            {
                // A cancel raised by Retry starts a fresh SendRequestAsync, which resumes from the
                // kept temp file. A cancel from Pause or Abort is passed up to SendRequestAsync.
                if (_retrying)
                    await SendRequestAsync();
                else
                {
                    throw;
                }
            }
        }

        private void ResetRetry()
        {
            // Restarting the stall timer gives the new attempt a full cool-down before it can be
            // retried.
            _retryTrigTime = GetTime();
            _retrying = false;
        }

        private async UniTask SendRequestAsyncInternal()
        {
            MakeSureDirectoryExist();
            await DownloadToTempFile();
            await OnTempFileDownloaded();
            MoveTempFileToDestination();
        }

        private void MakeSureDirectoryExist()
        {
            _downloadedDirectory.MakeSureDirExist();
        }

        private async UniTask DownloadToTempFile()
        {
            var fileLength = GetCacheFileLength();
            using (var webRequest = new UnityWebRequest(Address, UnityWebRequest.kHttpVerbGET,
                new DownloadHandlerFile(TempFilePath, true), null))
            {
                // The range is open-ended from the cached size, and the handler appends, so a
                // retried or resumed attempt continues the partial file.
                webRequest.SetRequestHeader("Range", $"bytes={fileLength}-");
                // Passing this as the IProgress makes UniTask call Report while the request runs,
                // and Report drives the stall check.
                await webRequest.SendWebRequest().ToUniTask(this, cancellationToken: _cancelTokenSource.Token);
                // Completion is reported as 1, which also refreshes the stall state before the
                // hook and the move.
                Report(1);
            }
        }

        /// <summary>
        /// Derived classes can override this hook to process the temp file before it is moved. The
        /// default only waits one millisecond.
        /// </summary>
        protected virtual async UniTask OnTempFileDownloaded()
        {
            await UniTask.Delay(1);
        }

        protected virtual void MoveTempFileToDestination()
        {
            RenameFile();
        }

        protected void RenameFile()
        {
            Path.GetDirectoryName(DownloadedPath).MakeSureDirExist();
            // An older file at the destination is replaced by the download.
            if (File.Exists(DownloadedPath))
                File.Delete(DownloadedPath);
            File.Move(TempFilePath, DownloadedPath);
        }

        public void Report(float progress)
        {
            // Maps progress within one attempt onto the whole download. For example, with 0.4
            // reached before a retry, 0.5 of the new attempt reports 0.4 + 0.5 × 0.6 = 0.7.
            progress = Mathf.LerpUnclamped(_progressBeforeRetry, 1, progress);
            FireProgressChanged(progress);
            RetryIfProgressUnChanged(progress);
        }

        private void FireProgressChanged(float progress)
        {
            _progressCallback?.Invoke(this, progress);
            OnProgressChanged?.Invoke(this, progress);
        }

        /// <summary>
        /// Any change in the mapped progress restarts the timer and refills the five retries. Only
        /// an unchanged value that outlasts _retryColdTime triggers Retry.
        /// </summary>
        private void RetryIfProgressUnChanged(float progress)
        {
            if (_progress != progress)
            {
                _progress = progress;
                _retryTrigTime = GetTime();
                _retryCount = RetryCount;
            }
            else
            {
                // After five stall retries without progress, further stalls are not acted on.
                if (_retryCount <= 0) return;

                var deltaTime = GetTime() - _retryTrigTime;

                if (deltaTime > _retryColdTime)
                {
                    _retryCount--;
                    Retry();
                }
            }
        }

        /// <summary>
        /// Setting _retrying first makes SendRequestAsyncOnce restart instead of ending. The old
        /// source is disposed right after it is cancelled and replaced for the next attempt.
        /// </summary>
        public void Retry()
        {
            _progressBeforeRetry = _progress;
            _retrying = true;
            _cancelTokenSource.Cancel();
            _cancelTokenSource.Dispose();
            _cancelTokenSource = new CancellationTokenSource();
        }

        private static float GetTime()
        {
            return Time.unscaledTime;
        }

        public async UniTask Abort()
        {
            // Once finished it only deletes the temp file that a pause kept. Otherwise it waits until
            // the cancelled send has cleaned up.
            if (IsDone)
            {
                ClearTempFile();
                return;
            }
            _isDeleteCache = true;
            _cancelTokenSource.Cancel();
            await UniTask.WaitUntil(() => IsDone);
        }

        public async UniTask Pause()
        {
            // Pause leaves the temp file in place, so Continue resumes from its length.
            if (IsDone) return;
            _isDeleteCache = false;
            _cancelTokenSource.Cancel();
            await UniTask.WaitUntil(() => IsDone);
        }

        public async UniTask Continue()
        {
            _isDeleteCache = false;
            // The resumed send runs again, so Pause and Abort must wait for it.
            IsDone = false;
            // A fresh token is needed because the pause has already cancelled the old one.
            _cancelTokenSource.Dispose();
            _cancelTokenSource = new CancellationTokenSource();
            await SendRequestAsync();
        }

        private void ClearTempFile()
        {
            if (File.Exists(TempFilePath))
                File.Delete(TempFilePath);
        }

        /// <summary>
        /// Returns the partial file size used as the Range start, or 0 when the temp file is
        /// missing.
        /// </summary>
        private int GetCacheFileLength()
        {
            var count = 0;
            var info = new FileInfo(TempFilePath);
            if (info.Exists)
            {
                count = (int)info.Length;
            }

            return count;
        }
    }
}

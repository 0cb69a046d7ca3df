/*
 * Downloads one URI into a file with UnityWebRequest, resuming from a partial temp file that
 * belongs to this instance. Send starts SendRequest as a coroutine. A HEAD request reads the total
 * size, then a ranged GET appends from the cached length into the temp file, and on success the
 * temp file is moved to DownloadedPath. Pause aborts the live request and sets a flag that the
 * polling loop checks, while Continue simply sends again and picks up where the temp file stopped.
 * OnDownloaded fires on every ending path, pause included, while OnFinished fires only on an error
 * or on success.
 */
using System;
using System.Collections;
using System.IO;
using SolvaRel.Common;
using UnityEngine;
using UnityEngine.Networking;

namespace SolvaRel.Io.Files
{
    public class DefaultDownloader : IDownload
    {
        private const string LengthName = "Content-Length";

        /// <summary>
        /// This is a shared temp folder under persistent data. The constructor gives each instance
        /// a fresh GUID file name inside it, so a new instance for the same address starts without
        /// any partial file.
        /// </summary>
        private readonly string _tempPath = Application.persistentDataPath + "/Temp/";

        private UnityWebRequest _webRequest;
        private readonly string _tempFilePath;

        /// <summary>
        /// Pause sets this flag and Send clears it. The polling loop in SendRequest stops on it.
        /// </summary>
        private bool _isAbort;

        public DefaultDownloader(Uri address, string downloadedPath)
        {
            if (address == null) throw new ArgumentNullException("address");
            if (string.IsNullOrEmpty(downloadedPath)) throw new ArgumentNullException("downloadedPath");

            Address = address;
            DownloadedPath = downloadedPath;

            // The folder is created up front because DownloadHandlerFile later writes into
            // _tempFilePath inside it.
            if (!Directory.Exists(_tempPath))
            {
                Directory.CreateDirectory(_tempPath);
            }

            _tempFilePath = Path.Combine(_tempPath, Guid.NewGuid().ToString());
        }

        public Action<IDownload> OnDownloaded { get; set; }
        public Uri Address { get; }
        public string DownloadedPath { get; }
        public string Error { get; private set; }
        public Action<bool, string> OnFinished { get; set; }
        public Action<int, int> OnProgress { get; set; }
        public Action OnAbort { get; set; }

        public void ClearCache()
        {
            if (File.Exists(_tempFilePath))
                File.Delete(_tempFilePath);
        }

        /// <summary>
        /// Abort is Pause plus the OnAbort callback plus deletion of the partial file, so a later
        /// Continue restarts from byte 0.
        /// </summary>
        public void Abort()
        {
            Pause();
            OnAbort?.Invoke();
            ClearCache();
        }

        public void Pause()
        {
            // Before the first GET, _webRequest is null, so a pause during the HEAD phase is
            // recorded only by the flag.
            _webRequest?.Abort();
            _isAbort = true;
        }

        public void Continue()
        {
            Send();
        }

        public void Send()
        {
            _isAbort = false;
            CoroutineCenter.StartCoroutine(SendRequest());
        }

        public IEnumerator SendRequest()
        {
            var headRequest = UnityWebRequest.Head(Address);

            yield return headRequest.SendWebRequest();

            // A failed HEAD ends the download before any GET. Error and OnFinished carry the
            // message, and OnDownloaded still fires, which lets DownloadCenter free the slot.
            if (headRequest.isHttpError || headRequest.isNetworkError)
            {
                Error = headRequest.error;
                OnFinished?.Invoke(false, headRequest.error);
                OnDownloaded?.Invoke(this);
                yield break;
            }

            // Content-Length from HEAD is the total size. Without the header it stays 0, unknown.
            long.TryParse(headRequest.GetResponseHeader(LengthName), out var totalLength);
            var fileLength = GetCacheFileLength();

            _webRequest = UnityWebRequest.Get(Address);
            // The range starts at the cached byte count, and the handler appends, so the download
            // resumes. For example, with 300 bytes cached it asks for bytes 300 onward. An unknown
            // total leaves the range open.
            _webRequest.SetRequestHeader("Range", "bytes=" + fileLength + "-" + (totalLength > 0 ? totalLength.ToString() : ""));
            _webRequest.downloadHandler = new DownloadHandlerFile(_tempFilePath, true);

            _webRequest.SendWebRequest();

            // A pause also ends a request that the abort has already made done.
            while (_isAbort || !_webRequest.isDone)
            {
                if (_isAbort)
                {
                    OnDownloaded?.Invoke(this);
                    yield break;
                }
                yield return null;
                // Progress is cumulative: the cached bytes plus the bytes of this request. For
                // example, 300 cached and 200 received reports 500 against the HEAD total, which
                // is 0 when unknown.
                OnProgress?.Invoke((int)_webRequest.downloadedBytes + fileLength, (int)totalLength);
            }

            if (_webRequest.isHttpError || _webRequest.isNetworkError)
            {
                Error = _webRequest.error;
                OnFinished?.Invoke(false, _webRequest.error);
                OnDownloaded?.Invoke(this);
                yield break;
            }

            // The move happens before the callbacks, so OnFinished(true) finds the file already at
            // DownloadedPath.
            SaveFile();
            OnDownloaded?.Invoke(this);
            OnFinished?.Invoke(true, string.Empty);
        }

        /// <summary>
        /// Returns the size of the partial temp file, or 0 when there is none. SendRequest uses it
        /// as the start of the Range header and adds it to the reported progress.
        /// </summary>
        private int GetCacheFileLength()
        {
            var count = 0;
            var info = new FileInfo(_tempFilePath);
            if (info.Exists)
            {
                count = (int)info.Length;
            }

            return count;
        }

        private void SaveFile()
        {
            // File.Move needs the target folder to exist and fails on an existing target, hence
            // the two checks before it.
            string dirName = Path.GetDirectoryName(DownloadedPath);
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }

            if (File.Exists(DownloadedPath))
                // 存储的时候,如果文件已经存在，则默认覆盖旧文件
                File.Delete(DownloadedPath);

            File.Move(_tempFilePath, DownloadedPath);
        }
    }
}

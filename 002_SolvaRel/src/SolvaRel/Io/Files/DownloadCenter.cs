/*
 * Caps how many DefaultDownloader coroutines run at once and shares one downloader per URI. Get
 * returns a running or queued downloader for the same URI. Otherwise it creates one and starts it,
 * or queues it when the running count has reached ThreadMax. Each downloader's OnDownloaded
 * removes it from the running map and starts the oldest queued one, so the queue drains one entry
 * per finished or paused download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvaRel.Common;
using SolvaRel.Main;

namespace SolvaRel.Io.Files
{
    internal class DownloadCenter : IDownloadCenter
    {
        public const int MaxDownloadCount = 50;

        public int ThreadMax
        {
            get => _threadMax;
            set
            {
                // Only the upper bound is checked: any value above 50 throws.
                if (value > MaxDownloadCount) throw new ArgumentNullException("最大并行下载数量不能超过50");
                _threadMax = value;
            }
        }

        private int _threadMax = MaxDownloadCount;
        private readonly Dictionary<Uri, IDownload> _uriToDownloader;
        private readonly List<IDownload> _waitingQueue;

        public DownloadCenter()
        {
            _uriToDownloader = new Dictionary<Uri, IDownload>();
            _waitingQueue = new List<IDownload>();
        }

        public IDownload Get(Uri uri, string downloadedPath)
        {
            var download = GetDownloader(uri);
            // A later call with the same URI gets the existing downloader, so its own
            // downloadedPath is not used.
            if (download != null) return download;

            download = new DefaultDownloader(uri, downloadedPath)
            {
                OnDownloaded = OnDownloadHandle
            };

            // Capacity counts the running map only. With ThreadMax 2 and two downloads running, a
            // third waits in the list.
            if (_uriToDownloader.Count >= _threadMax)
            {
                _waitingQueue.Add(download);
            }
            else
            {
                _uriToDownloader.Add(uri, download);
                CoroutineCenter.StartCoroutine(download.SendRequest());
            }

            return download;
        }

        private IDownload GetDownloader(Uri uri)
        {
            if (_uriToDownloader.TryGetValue(uri, out var downloader))
            {
                return downloader;
            }
            else
            {
                foreach (var download in _waitingQueue)
                {
                    if (download.Address == uri)
                        return download;
                }

                return null;
            }
        }

        /// <summary>
        /// This also runs when a download stops through Pause, because DefaultDownloader fires
        /// OnDownloaded then, so a paused download frees its slot.
        /// </summary>
        private void OnDownloadHandle(IDownload download)
        {
            if (_uriToDownloader.ContainsKey(download.Address))
                _uriToDownloader.Remove(download.Address);
            CheckQueue();
        }

        private void CheckQueue()
        {
            if (_waitingQueue.Count > 0)
            {
                // The oldest queued downloader takes the freed slot first, in first-in, first-out
                // order.
                var download = _waitingQueue.First();
                _uriToDownloader.Add(download.Address, download);
                _waitingQueue.Remove(download);
                CoroutineCenter.StartCoroutine(download.SendRequest());
            }
        }
    }
}

/*
 * Runs IDownloadAsync downloads created by a factory, with a cap on how many are active at once.
 * GetAsync joins a running or waiting download with the same URI and path by adding its progress
 * callback and waiting until IsDone. Otherwise it creates a downloader and waits in the waiting
 * list while the active list is full. It then runs the downloader and removes it from the active
 * list when SendRequestAsync ends, even on failure. A slot is held exactly as long as its GetAsync
 * call is still running its download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using SolvaRel.Common;
using SolvaRel.Io.Extensions;
using SolvaRel.Main;
using JetBrains.Annotations;

namespace SolvaRel.Io.Files
{
    internal class DownloadCenterAsync : IDownloadCenterAsync
    {
        private const int DefaultMaxDownloadCount = 50;

        private readonly List<IDownloadAsync> _downloadingQueue;
        private readonly List<IDownloadAsync> _waitingQueue;
        private readonly IDownloaderFactory _downloaderFactory;
        
        public int ThreadMax
        {
            get => _threadMax;
            set
            {
                // Zero is accepted and means no limit, as IsDownloadingQueueFull shows.
                if (value < 0) throw new ArgumentException("值不能小于0");
                _threadMax = value;
            }
        }

        /// <summary>
        /// Resolves the factory from the context and chains to the constructor that null-checks it.
        /// </summary>
        public DownloadCenterAsync(IContext ctx) 
            : this(ctx.GetService<IDownloaderFactory>())
        {
            _downloadingQueue = new List<IDownloadAsync>(ThreadMax);
            _waitingQueue = new List<IDownloadAsync>();
        }

        private int _threadMax = DefaultMaxDownloadCount;

        internal DownloadCenterAsync(IDownloaderFactory downloaderFactory)
        {
            _downloaderFactory = downloaderFactory ?? throw new ArgumentNullException(nameof(downloaderFactory));
            _downloadingQueue = new List<IDownloadAsync>(ThreadMax);
            _waitingQueue = new List<IDownloadAsync>();
        }

        public async UniTask<IDownloadAsync> GetAsync(
            [NotNull] Uri uri, [NotNull] string downloadedPath,
            Action<IDownloadAsync, float> progressCallbackCallback = null)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            if (string.IsNullOrEmpty(downloadedPath)) throw new ArgumentNullException(nameof(downloadedPath));
            
            var downloader = GetDownloader(uri, downloadedPath);
            if (downloader != null)
            {
                // A joined caller gets the same instance once IsDone is set, whether the download
                // succeeded, failed or was paused. Its callback stays attached to that downloader
                // afterwards.
                downloader.OnProgressChanged += progressCallbackCallback;
                await TaskExtension.WaitUntil(() => downloader.IsDone);
                return downloader;
            }

            var newDownloader = CreateDownloader(uri, downloadedPath, progressCallbackCallback);

            if (IsDownloadingQueueFull())
            {
                _waitingQueue.Add(newDownloader);
                // This polls until a slot is free. Meanwhile the downloader stays in the waiting
                // list, where GetDownloader can find it for joining callers.
                await TaskExtension.WaitWhile(IsDownloadingQueueFull);
                _waitingQueue.Remove(newDownloader);
            }

            _downloadingQueue.Add(newDownloader);

            try
            {
                // Exceptions rethrown by SendRequestAsync reach this caller, and the finally block
                // still frees the slot.
                await newDownloader.SendRequestAsync();
            }
            finally
            {
                OnDownloadHandle(newDownloader);
            }

            return newDownloader;
        }

        private IDownloadAsync GetDownloader(Uri uri, string downloadedPath)
        {
            var download = _downloadingQueue
                .Find(downloading => IsIdentity(downloading, uri, downloadedPath));

            return download 
                   ?? _waitingQueue.FirstOrDefault(waiting => IsIdentity(waiting, uri, downloadedPath));
        }

        private static bool IsIdentity(IDownloadAsync download, Uri uri, string downloadedPath)
        {
            // Matches on the downloader's stored Address, which CreateDownloader set to the
            // escaped URI, and on the path. The same URI with two different paths therefore
            // downloads twice.
            return uri == download.Address && downloadedPath == download.DownloadedPath;
        }

        private IDownloadAsync CreateDownloader(Uri uri, string downloadedPath, Action<IDownloadAsync, float> progressCallbackCallback = null)
        {
            Uri escapeUri = uri.GetEscapeUri();
            return _downloaderFactory.Create(escapeUri, downloadedPath, progressCallbackCallback);
        }

        private bool IsDownloadingQueueFull()
        {
            // For example, with ThreadMax 3 and three active downloads, a fourth request waits.
            // With ThreadMax 0 it never waits.
            if (ThreadMax == 0) return false;
            return _downloadingQueue.Count >= ThreadMax;
        }

        private void OnDownloadHandle(IDownloadAsync downloader)
        {
            _downloadingQueue.Remove(downloader);
        }
    }
}

/*
 * Downloads one URL to a local path through a temp file in the persistent data Temp folder. It
 * resumes from the bytes the temp file already holds by sending an HTTP Range header. While bytes
 * are copied, a companion loop reports progress. If the value stays unchanged longer than a random
 * stall window, the token is cancelled and the send restarts from the cached bytes. Pause and
 * Abort cancel the same token and wait for IsDone; Abort deletes the temp file, Pause keeps it for
 * Continue. On success the temp file replaces any file at DownloadedPath.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SolvaRel.Common;
using UnityEngine;
using Cysharp.Threading.Tasks;
using SolvaRel.Io.Extensions;

namespace SolvaRel.Io.Files
{
	internal class HttpClientFileDownloaderAsync : IDownloadAsync, IProgress<float>
	{
		/// <summary>
		/// Decides what a cancellation does to the temp file: true (set by Abort) deletes it, false
		/// (Pause, Continue) keeps it.
		/// </summary>
		private bool _isDeleteCache;
		private CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();
		/// <summary>
		/// Uses the integer overload of Random.Range, so the stall window is a whole number of
		/// seconds from 8 to 11, drawn once per downloader.
		/// </summary>
		private readonly float _retryColdTime = UnityEngine.Random.Range(8, 12);
		private readonly string _tempFilePath;
		private readonly string _downloadedDirectory;

		private float _retryTrigTime;
		private bool _retrying;
		/// <summary>
		/// Holds the last reported fraction; RetryIfProgressUnChanged compares each new report
		/// against it.
		/// </summary>
		private float _progress;
		private Stream _fileStream;
		private long _fileLength;
		private long _filePosition;


		public Action<IDownloadAsync, float> OnProgressChanged { get; set; }

		public Uri Address { get; }

		public string DownloadedPath { get; set; }

		public bool IsDone { get; private set; }

		public Action<IDownloadAsync, float> ProgressCallback { get; set; }

		public HttpClientFileDownloaderAsync(Uri address, string downloadedPath)
		{
			if (address == null) throw new ArgumentNullException("address");
			if (string.IsNullOrEmpty(downloadedPath)) throw new ArgumentNullException("downloadedPath");
			Address = address;

			this.DownloadedPath = downloadedPath;
			_downloadedDirectory = Path.Combine(Application.persistentDataPath, "Temp");
			if (string.IsNullOrEmpty(_downloadedDirectory))
				throw new ArgumentException("路径错误：" + downloadedPath, "downloadedPath");
			this._tempFilePath = Path.Combine(_downloadedDirectory, GetTempFileName());
		}

		public async UniTask SendRequestAsync()
		{
			try
			{
				await SendRequestAsyncOnce();
			}
			catch (OperationCanceledException e)
			{
				// The cancellation is swallowed, and the temp file is deleted only when Abort
				// asked for it.
				if (_isDeleteCache) ClearTempFile();
			}
			catch (Exception e)
			{
				ClearTempFile();
				throw;
			}
			finally
			{
				this.IsDone = true;
			}
		}

		private async Task SendRequestAsyncOnce()
		{
			try
			{
				ResetRetry();
				await SendRequestAsyncInternal();
			}
			catch (OperationCanceledException)
			{
				// A cancel caused by Retry re-enters the whole send, which resets the retry flag
				// and resumes from the bytes already written. A cancel from Pause or Abort is
				// rethrown to SendRequestAsync.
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
			// Restarts the stall timer so time spent before this attempt is not counted against
			// it.
			_retryTrigTime = GetTime();
			_retrying = false;
		}

		private async Task SendRequestAsyncInternal()
		{
			MakeSureDirectoryExist();
			await DownloadToTempFile();
			MoveTempFileToDestination();
		}

		private void MakeSureDirectoryExist()
		{
			_downloadedDirectory.MakeSureDirExist();
		}

		private async Task DownloadToTempFile()
		{
			// The temp file length is the resume offset. For example, 1000 cached bytes send
			// "Range: bytes=1000-", and writing starts at position 1000.
			int cacheFileLength = GetCacheFileLength();
			var request = new HttpRequestMessage(HttpMethod.Get, Address);
			request.Headers.Add("Range", $"bytes={cacheFileLength}-");
			using (var response = await FileDownloader.SendAsync(request, HttpCompletionOption.ResponseHeadersRead,
				_cancelTokenSource.Token).ConfigureAwait(true))
			{
				response.EnsureSuccessStatusCode();
				using (var source = await response.Content.ReadAsStreamAsync().ConfigureAwait(true))
				{
					// The response sends only the bytes after the cached part, so those are added to
					// its length to match the file position, which counts them too.
					_fileLength = cacheFileLength + (response.Content.Headers.ContentLength ?? 0);
					_fileStream = File.Open(_tempFilePath, FileMode.OpenOrCreate);
					using (_fileStream)
					{
						_fileStream.Position = cacheFileLength;
						// The copy is started without awaiting so the progress loop can poll the
						// stream position while it runs; both are awaited before the final report.
						var downloadTask = source.CopyToAsync(_fileStream, 81920, _cancelTokenSource.Token);
						var progressTask = ProgressChanged(downloadTask);
						await downloadTask;
						await progressTask;
						// Reports the final fraction once the copy ends, for example position 5000
						// of length 5000 gives 1.
						HandleProgressChanged((float)_fileStream.Position / _fileLength);
					}
				}
			}
		}

		private async Task ProgressChanged(Task task)
		{
			while (!task.IsCompleted)
			{
				// A length of zero reports 1 instead of dividing. Each pass only yields, so the
				// polling is continuous rather than on a timer.
				if (_fileLength == 0L)
					HandleProgressChanged(1);
				else
					HandleProgressChanged((float)_fileStream.Position / _fileLength);

				await Task.Yield();
			}
		}

		private void MoveTempFileToDestination()
		{
			var directoryName = Path.GetDirectoryName(DownloadedPath);
			directoryName.MakeSureDirExist();
			// An older file at the destination is replaced by the download.
			if (File.Exists(DownloadedPath))
				File.Delete(DownloadedPath);
			File.Move(_tempFilePath, DownloadedPath);
		}

		private void HandleProgressChanged(float progress)
		{
			Report(Mathf.Clamp01(progress));
			// The unclamped value also feeds the stall check, so a stall can only be detected
			// while reports keep arriving.
			RetryIfProgressUnChanged(progress);
		}

		public void Report(float progress)
		{
			ProgressCallback?.Invoke(this, progress);
		}

		/// <summary>
		/// A change restarts the stall timer. An equal value checks the elapsed time: with a 10
		/// second window, 11 seconds at the same fraction calls Retry.
		/// </summary>
		private void RetryIfProgressUnChanged(float progress)
		{
			if (_progress != progress)
			{
				_progress = progress;
				_retryTrigTime = GetTime();
			}
			else
			{
				float wait = GetTime() - _retryTrigTime;
				if (wait > _retryColdTime)
				{
					Retry();
				}
			}
		}

		/// <summary>
		/// Sets _retrying before cancelling so the catch in SendRequestAsyncOnce treats this
		/// cancellation as a retry, then creates a fresh token for the next attempt.
		/// </summary>
		private void Retry()
		{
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
			// Once finished it only deletes the temp file that a pause kept.
			if (IsDone)
			{
				ClearTempFile();
				return;
			}
			_isDeleteCache = true;
			_cancelTokenSource.Cancel();
			// WaitUntil polls IsDone, which SendRequestAsync sets in its finally once the
			// cancelled transfer unwinds.
			await TaskExtension.WaitUntil(() => IsDone);
		}

		public async UniTask Pause()
		{
			// A finished download has nothing to pause.
			if (IsDone) return;
			_isDeleteCache = false;
			_cancelTokenSource.Cancel();
			await TaskExtension.WaitUntil(() => IsDone);
		}

		public async UniTask Continue()
		{
			_isDeleteCache = false;
			// The resumed send runs again, so Pause and Abort must wait for it.
			IsDone = false;
			// Pause left the old token cancelled, so a new source is needed before sending again;
			// the kept temp file supplies the resume offset.
			_cancelTokenSource.Dispose();
			_cancelTokenSource = new CancellationTokenSource();
			await SendRequestAsync();
		}

		private void ClearTempFile()
		{
			if (File.Exists(_tempFilePath))
				File.Delete(_tempFilePath);
		}

		private int GetCacheFileLength()
		{
			if (File.Exists(_tempFilePath))
				return (int)new FileInfo(_tempFilePath).Length;
			return 0;
		}
		private string GetTempFileName()
		{
			return Guid.NewGuid().ToString();
		}

		/// <summary>
		/// One HttpClient is shared by every instance of this downloader.
		/// </summary>
		private static readonly HttpClient FileDownloader = new HttpClient();
	}
}

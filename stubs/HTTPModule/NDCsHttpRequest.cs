// Stand-in for the HTTP client library (not the real one): a file download that NDCSModule runs. The
// body is written to a temp file, which is moved to the local path once complete. With resume on,
// a temp file left by an earlier download to the same local path is continued with a Range request.
// Callbacks are delivered like NDHttpRequest's, on the context that was current at NDCSModule.Download:
// progress (downloaded, total bytes; total is -1 when the server gives no length), then exactly one of
// finish (null response on a network error, see Exception) or abort.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using HTTPModule;

namespace HTTPClient.Module
{
    public class NDCsHttpRequest : NDHttpRequest
    {
        private const int k_Finished = 1;
        private const int k_Aborted = 2;
        private readonly NDCSModule m_Module;
        private readonly string m_LocalPath;
        private readonly string m_TempFile;
        private readonly bool m_Resume;
        private readonly Action<NDHttpRequest, NDHttpResponse> m_OnFinish;
        private readonly Action<NDHttpRequest, int, int> m_OnProgress;
        private readonly Action<NDHttpRequest> m_OnAbort;
        private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        private readonly object m_Lock = new object();
        private int m_Ended;
        private int m_ProgressPosted;
        private int m_Downloaded;
        private int m_Total;
        private bool m_IsRunning;
        private bool m_ClearCache;

        internal NDCsHttpRequest(NDCSModule module, Uri uri, string localPath, string tempFile, bool resume,
            Action<NDHttpRequest, NDHttpResponse> onFinish, Action<NDHttpRequest, int, int> onProgress, Action<NDHttpRequest> onAbort)
            : base(uri, HTTPMethods.Get, true, false, null)
        {
            m_Module = module;
            m_LocalPath = Path.GetFullPath(localPath);
            m_TempFile = Path.GetFullPath(tempFile);
            m_Resume = resume;
            m_OnFinish = onFinish;
            m_OnProgress = onProgress;
            m_OnAbort = onAbort;
            m_Context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Stops the download, waiting or running, and raises abort. The temp file stays, for a later
        /// download to resume or ClearCache to delete. Nothing happens once the download has ended.
        /// </summary>
        public void Abort()
        {
            if (Interlocked.CompareExchange(ref m_Ended, k_Aborted, 0) != 0)
                return;
            m_Cancel.Cancel();
            m_Module.Remove(this);
            Deliver(() => m_OnAbort?.Invoke(this), true);
        }

        /// <summary>Deletes the temp file; while the transfer still writes it, as soon as that stops.</summary>
        public void ClearCache()
        {
            lock (m_Lock)
            {
                m_ClearCache = m_IsRunning;
                if (m_IsRunning)
                    return;
            }
            DeleteTemp();
        }

        internal async Task RunAsync()
        {
            lock (m_Lock)
                m_IsRunning = true;
            NDHttpResponse result = null;
            try
            {
                if (!m_Cancel.IsCancellationRequested)
                    result = await TransferAsync(m_Resume);
            }
            catch (Exception e)
            {
                Exception = e;
            }
            finally
            {
                bool clear;
                lock (m_Lock)
                {
                    m_IsRunning = false;
                    clear = m_ClearCache;
                }
                if (clear)
                    DeleteTemp();
                m_Module.Ended();
            }
            if (Interlocked.CompareExchange(ref m_Ended, k_Finished, 0) == 0)
            {
                response = result;
                Deliver(() => m_OnFinish?.Invoke(this, result), true);
            }
        }

        private async Task<NDHttpResponse> TransferAsync(bool resume)
        {
            long offset = resume && File.Exists(m_TempFile) ? new FileInfo(m_TempFile).Length : 0;
            using (var message = CreateMessage())
            {
                if (offset > 0)
                    message.Headers.Range = new RangeHeaderValue(offset, null);
                using (var reply = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
                {
                    CurrentUri = reply.RequestMessage?.RequestUri ?? uri;
                    // The temp file no longer fits what the server has: start again from nothing.
                    if (reply.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && offset > 0)
                        return await TransferAsync(false);
                    var result = new NDHttpResponse(reply, null);
                    if (!result.IsSuccess)
                        return result;
                    if (reply.StatusCode != HttpStatusCode.PartialContent)
                        offset = 0;
                    var total = reply.Content.Headers.ContentLength is long length ? offset + length : -1;

                    Directory.CreateDirectory(Path.GetDirectoryName(m_TempFile));
                    using (var source = await reply.Content.ReadAsStreamAsync(m_Cancel.Token))
                    using (var target = new FileStream(m_TempFile, offset > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                    {
                        var buffer = new byte[81920];
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, m_Cancel.Token)) > 0)
                        {
                            target.Write(buffer, 0, read);
                            offset += read;
                            Progress((int)offset, (int)total);
                        }
                    }
                    m_Cancel.Token.ThrowIfCancellationRequested();
                    Directory.CreateDirectory(Path.GetDirectoryName(m_LocalPath));
                    File.Move(m_TempFile, m_LocalPath, true);
                    return result;
                }
            }
        }

        private void DeleteTemp()
        {
            if (File.Exists(m_TempFile))
                File.Delete(m_TempFile);
        }

        /// <summary>
        /// Posts one progress callback at a time; it reports the latest figures when it runs, so a slow
        /// receiver gets fewer calls, not stale ones.
        /// </summary>
        private void Progress(int downloaded, int total)
        {
            Volatile.Write(ref m_Downloaded, downloaded);
            Volatile.Write(ref m_Total, total);
            if (Interlocked.Exchange(ref m_ProgressPosted, 1) != 0)
                return;
            Deliver(() =>
            {
                Volatile.Write(ref m_ProgressPosted, 0);
                if (Volatile.Read(ref m_Ended) != k_Aborted)
                    m_OnProgress?.Invoke(this, Volatile.Read(ref m_Downloaded), Volatile.Read(ref m_Total));
            }, false);
        }
    }
}

// Stand-in for the HTTP client library (not the real one): the file-download module. Downloads queue in
// the order they are asked for, and at most the thread maximum of them run at once, each on a
// background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using HTTPModule;

namespace HTTPClient.Module
{
    public class NDCSModule
    {
        private readonly object m_Lock = new object();
        private readonly List<NDCsHttpRequest> m_Waiting = new List<NDCsHttpRequest>();
        private int m_Running;
        private int m_ThreadMax = 50;

        public static NDCSModule Instance { get; } = new NDCSModule();

        /// <summary>The most downloads that run at once; the others wait.</summary>
        public void SetDownloadThreadMax(int value)
        {
            lock (m_Lock)
                m_ThreadMax = value;
            StartWaiting();
        }

        /// <summary>
        /// Downloads uri to localPath, through a temp file in tempPath named after localPath (beside
        /// localPath when tempPath is empty), so that a later download to the same path can resume it.
        /// </summary>
        public NDCsHttpRequest Download(string localPath, Uri uri, Action<NDHttpRequest, NDHttpResponse> onFinish,
            Action<NDHttpRequest, int, int> onProgress, Action<NDHttpRequest> onAbort, bool resume, string tempPath)
        {
            var tempFile = string.IsNullOrEmpty(tempPath)
                ? localPath + ".tmp"
                : Path.Combine(tempPath, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(localPath)))) + ".tmp");
            var request = new NDCsHttpRequest(this, uri, localPath, tempFile, resume, onFinish, onProgress, onAbort);
            lock (m_Lock)
                m_Waiting.Add(request);
            StartWaiting();
            return request;
        }

        internal void Remove(NDCsHttpRequest request)
        {
            lock (m_Lock)
                m_Waiting.Remove(request);
        }

        internal void Ended()
        {
            lock (m_Lock)
                m_Running--;
            StartWaiting();
        }

        private void StartWaiting()
        {
            lock (m_Lock)
            {
                while (m_Running < m_ThreadMax && m_Waiting.Count > 0)
                {
                    var request = m_Waiting[0];
                    m_Waiting.RemoveAt(0);
                    m_Running++;
                    Task.Run(request.RunAsync);
                }
            }
        }
    }
}

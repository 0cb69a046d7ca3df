// Stand-in for the Unity engine (not the engine): UnityWebRequest. It does real HTTP through
// System.Net.Http for http(s) URLs and reads local paths (plain or file://), on a background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";

        private static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation m_Operation;
        private long m_ContentLength = -1;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public string method { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError => responseCode >= 400;

        public bool isDone => m_Operation != null && m_Operation.isDone;

        public ulong downloadedBytes { get; private set; }

        public float downloadProgress => isDone ? 1f : m_ContentLength > 0 ? (float)downloadedBytes / m_ContentLength : 0f;

        public void SetRequestHeader(string name, string value) => m_RequestHeaders[name] = value;

        public string GetResponseHeader(string name) => m_ResponseHeaders.TryGetValue(name, out var value) ? value : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be reused.");
            m_Operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(Transfer);
            return m_Operation;
        }

        public void Abort() => m_Cancel.Cancel();

        public void Dispose()
        {
            m_Cancel.Cancel();
            downloadHandler?.Dispose();
        }

        private async Task Transfer()
        {
            try
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                    await TransferHttp(uri);
                else
                    await TransferFile(uri != null && uri.IsFile ? uri.LocalPath : url);
                if (isHttpError)
                    error = $"HTTP/1.1 {responseCode} {(System.Net.HttpStatusCode)responseCode}";
                else
                    downloadHandler?.Complete();
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = m_Cancel.IsCancellationRequested ? "Request aborted" : e.Message;
            }
            finally
            {
                m_Operation.SetDone();
            }
        }

        private async Task TransferHttp(Uri uri)
        {
            using (var message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), uri))
            {
                foreach (var header in m_RequestHeaders)
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data);
                    if (uploadHandler.contentType != null)
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                using (var response = await s_Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
                {
                    responseCode = (long)response.StatusCode;
                    foreach (var header in response.Headers)
                        m_ResponseHeaders[header.Key] = string.Join(", ", header.Value);
                    foreach (var header in response.Content.Headers)
                        m_ResponseHeaders[header.Key] = string.Join(", ", header.Value);
                    m_ContentLength = response.Content.Headers.ContentLength ?? -1;
                    using (var stream = await response.Content.ReadAsStreamAsync())
                        await Receive(stream);
                }
            }
        }

        private async Task TransferFile(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Cannot connect to destination host", path);
            responseCode = 200;
            using (var stream = File.OpenRead(path))
            {
                m_ContentLength = stream.Length;
                m_ResponseHeaders["Content-Length"] = stream.Length.ToString();
                if (method != kHttpVerbHEAD)
                    await Receive(stream);
            }
        }

        private async Task Receive(Stream stream)
        {
            var buffer = new byte[64 * 1024];
            int read;
            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, m_Cancel.Token)) > 0)
            {
                downloadHandler?.Receive(buffer, read);
                downloadedBytes += (ulong)read;
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }

        public override float progress => webRequest.downloadProgress;
    }

    /// <summary>Receives the body of a request; this base keeps it in memory.</summary>
    public class DownloadHandler : IDisposable
    {
        private readonly MemoryStream m_Buffer = new MemoryStream();

        public virtual byte[] data => m_Buffer.ToArray();

        public virtual string text => System.Text.Encoding.UTF8.GetString(data);

        protected internal virtual void Receive(byte[] buffer, int length) => m_Buffer.Write(buffer, 0, length);

        protected internal virtual void Complete() { }

        public virtual void Dispose() { }
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; }
    }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly string m_Name;

        public DownloadHandlerAssetBundle(string url, uint crc)
        {
            m_Name = Path.GetFileName(Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.LocalPath : url);
        }

        public AssetBundle assetBundle { get; private set; }

        protected internal override void Complete()
        {
            var bytes = data;
            assetBundle = AssetBundle.Load(bytes, bytes.Length, m_Name);
        }

        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
    }
}

// Stand-in for the Unity engine (not the engine): UnityWebRequest. It does real HTTP through
// System.Net.Http for http(s) URLs and reads local paths (plain or file://), on a background task.
// Its download handlers keep the body in memory, write it to a file (not an error response's), or make
// a placeholder texture (sized from the image header), audio clip or bundle of it.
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
        internal const string kHttpVerbHEAD = "HEAD";

        private static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation m_Operation;
        private long m_ContentLength = -1;

        /// <summary>
        /// The upload handler argument is dropped, so this stub never sends a request body. Unity
        /// keeps the handler and sends its data with the request.
        /// </summary>
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
        }

        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri.AbsoluteUri, method, downloadHandler, uploadHandler)
        {
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Get(Uri uri) => Get(uri.AbsoluteUri);

        internal static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD, null, null);

        public static UnityWebRequest Head(Uri uri) => Head(uri.AbsoluteUri);

        internal string url { get; set; }

        internal string method { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        internal long responseCode { get; private set; }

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
                    await TransferFile(uri != null && uri.IsFile ? LocalPath(uri) : url);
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
                downloadHandler?.Close();
                m_Operation.SetDone();
            }
        }

        /// <summary>The file that a file URL names. "file:///" before an absolute path that begins with "/"
        /// reads as a network share; off Windows it is the path.</summary>
        private static string LocalPath(Uri uri) =>
            uri.IsUnc && Path.DirectorySeparatorChar == '/' ? "/" + uri.Host + Uri.UnescapeDataString(uri.AbsolutePath) : uri.LocalPath;

        private async Task TransferHttp(Uri uri)
        {
            using (var message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), uri))
            {
                foreach (var header in m_RequestHeaders)
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using (var response = await s_Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
                {
                    responseCode = (long)response.StatusCode;
                    foreach (var header in response.Headers)
                        m_ResponseHeaders[header.Key] = string.Join(", ", header.Value);
                    foreach (var header in response.Content.Headers)
                        m_ResponseHeaders[header.Key] = string.Join(", ", header.Value);
                    m_ContentLength = response.Content.Headers.ContentLength ?? -1;
                    // The body of an error response is not written to a file: the callers await the
                    // request without an exception and would take that file for the download.
                    if (!(isHttpError && downloadHandler is DownloadHandlerFile))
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
    public class DownloadHandler
    {
        private readonly MemoryStream m_Buffer = new MemoryStream();

        public virtual byte[] data => m_Buffer.ToArray();

        public virtual string text => System.Text.Encoding.UTF8.GetString(data);

        internal virtual void Receive(byte[] buffer, int length) => m_Buffer.Write(buffer, 0, length);

        internal virtual void Complete() { }

        /// <summary>Called when the request ends, whether or not it succeeded.</summary>
        internal virtual void Close() { }

        internal virtual void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>Writes the body to a file, created with its folder, or appended to when append is true.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string m_Path;
        private readonly bool m_Append;
        private readonly object m_Lock = new object();
        private FileStream m_File;

        public DownloadHandlerFile(string path) : this(path, false) { }

        public DownloadHandlerFile(string path, bool append)
        {
            m_Path = path;
            m_Append = append;
        }

        private FileStream Open()
        {
            if (m_File == null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_Path)));
                m_File = new FileStream(m_Path, m_Append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
            }
            return m_File;
        }

        /// <summary>
        /// Writing only to the file leaves the base buffer empty, so data gives an empty array and
        /// text an empty string here. Unity's DownloadHandlerFile throws NotSupportedException for
        /// raw data access.
        /// </summary>
        internal override void Receive(byte[] buffer, int length)
        {
            lock (m_Lock)
                Open().Write(buffer, 0, length);
        }

        internal override void Complete()
        {
            lock (m_Lock)
                Open();
        }

        internal override void Close()
        {
            lock (m_Lock)
            {
                m_File?.Dispose();
                m_File = null;
            }
        }

        internal override void Dispose() => Close();
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>
        /// The readable flag is ignored, so every texture is built the same way. In Unity it
        /// decides whether the texture's pixels stay readable from scripts.
        /// </summary>
        internal DownloadHandlerTexture(bool readable) { }

        /// <summary>The texture, or null when the body is not a PNG or JPEG image.</summary>
        internal Texture2D texture { get; private set; }

        internal override void Complete()
        {
            var image = new Texture2D(0, 0);
            texture = image.LoadImage(data) ? image : null;
        }

        /// <summary>
        /// A request without a texture handler gives null in this stub, where Unity throws instead.
        /// </summary>
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly string m_Name;

        internal DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            m_Name = Path.GetFileNameWithoutExtension(Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.LocalPath : url);
        }

        public AudioClip audioClip { get; private set; }

        /// <summary>
        /// The clip is empty and named after the URL's file name without its extension, so a URL
        /// ending in beep.wav gives beep. Unity decodes the audio data, but this stub never reads
        /// the body or the audio type.
        /// </summary>
        internal override void Complete() => audioClip = new AudioClip { name = m_Name };
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);

        public static UnityWebRequest GetTexture(string uri, bool nonReadable) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }

    /// <summary>The body of a request; the code sends none (it gives null), so it holds nothing.</summary>
    public class UploadHandler
    {
    }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly string m_Name;

        internal DownloadHandlerAssetBundle(string url, uint crc)
        {
            m_Name = Path.GetFileName(Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.LocalPath : url);
        }

        internal AssetBundle assetBundle { get; private set; }

        internal override void Complete()
        {
            var bytes = data;
            assetBundle = AssetBundle.Load(bytes, bytes.Length, m_Name);
        }

        /// <summary>
        /// A request without a bundle handler gives null in this stub, where Unity throws instead.
        /// </summary>
        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }

    public static class UnityWebRequestAssetBundle
    {
        /// <summary>
        /// version and crc go unused here, so this stub downloads the bundle each time with no
        /// check. Unity caches the bundle when version is set and fails the load when a nonzero crc
        /// does not match.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
    }
}

// Stand-in for the HTTP client library (not the real one): one HTTP request, sent through
// System.Net.Http. Send returns at once and the exchange runs on a background task. The callback is
// posted to the SynchronizationContext that was current when Send was called (in the player, the main
// thread), or runs on the background task if there was none. It always comes, once: with a null
// response when no reply arrived, and Exception then tells why.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace HTTPModule
{
    public class NDHttpRequest
    {
        // One client per connect timeout, since that is a setting of the connection handler.
        private static readonly ConcurrentDictionary<TimeSpan, HttpClient> s_Clients = new ConcurrentDictionary<TimeSpan, HttpClient>();
        private readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly HTTPMethods m_Method;
        private readonly bool m_KeepAlive;
        private readonly bool m_DisableCache;
        private readonly Action<NDHttpRequest, NDHttpResponse> m_Callback;
        private protected SynchronizationContext m_Context;

        public NDHttpRequest(Uri uri, HTTPMethods method, bool keepAlive, bool disableCache, Action<NDHttpRequest, NDHttpResponse> callback)
        {
            this.uri = uri;
            CurrentUri = uri;
            m_Method = method;
            m_KeepAlive = keepAlive;
            m_DisableCache = disableCache;
            m_Callback = callback;
        }

        public Uri uri { get; }

        /// <summary>The address that answered, after redirects.</summary>
        public Uri CurrentUri { get; private protected set; }

        /// <summary>The reply; null until the callback, and in it when no reply arrived.</summary>
        public NDHttpResponse response { get; private protected set; }

        /// <summary>Why no reply arrived, when none did.</summary>
        public Exception Exception { get; private protected set; }

        /// <summary>The request body; none when null.</summary>
        public byte[] RawData { get; set; }

        public TimeSpan ConnectTimeOut { get; set; } = TimeSpan.FromSeconds(20);

        /// <summary>Bounds the whole exchange of Send, from connecting to the end of the body.</summary>
        public TimeSpan TimeOut { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>True once the request has ended and its last callback is being delivered.</summary>
        public bool IsDone { get; private set; }

        public void SetHeader(string name, string value) => m_Headers[name] = value;

        public void Send()
        {
            m_Context = SynchronizationContext.Current;
            Task.Run(SendAsync);
        }

        private async Task SendAsync()
        {
            using (var timeout = new CancellationTokenSource(TimeOut))
            {
                try
                {
                    using (var message = CreateMessage())
                    using (var reply = await Client.SendAsync(message, timeout.Token))
                    {
                        CurrentUri = reply.RequestMessage?.RequestUri ?? uri;
                        response = new NDHttpResponse(reply, await reply.Content.ReadAsStringAsync(timeout.Token));
                    }
                }
                catch (OperationCanceledException) when (timeout.IsCancellationRequested)
                {
                    Exception = new TimeoutException("The request timed out after " + TimeOut.TotalSeconds + " s");
                }
                catch (Exception e)
                {
                    Exception = e;
                }
            }
            Deliver(() => m_Callback?.Invoke(this, response), true);
        }

        private protected HttpClient Client => s_Clients.GetOrAdd(ConnectTimeOut,
            t => new HttpClient(new SocketsHttpHandler { ConnectTimeout = t }) { Timeout = Timeout.InfiniteTimeSpan });

        private protected HttpRequestMessage CreateMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(m_Method.ToString().ToUpperInvariant()), uri);
            if (RawData != null)
                message.Content = new ByteArrayContent(RawData);
            // Content headers (Content-Type...) go on the body; without a body they are dropped.
            foreach (var header in m_Headers)
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
            message.Headers.ConnectionClose = !m_KeepAlive;
            if (m_DisableCache)
                message.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
            return message;
        }

        /// <summary>Runs the callback on the captured context, or here when there was none.</summary>
        private protected void Deliver(Action callback, bool isLast)
        {
            void Run()
            {
                if (isLast)
                    IsDone = true;
                callback();
            }

            if (m_Context == null)
                Run();
            else
                m_Context.Post(_ => Run(), null);
        }
    }
}

// Stand-in for the HTTP client library (not the real one): the reply to an NDHttpRequest, read from a
// System.Net.Http response. A download's body goes to its file, so its DataAsText is null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace HTTPModule
{
    public class NDHttpResponse
    {
        internal NDHttpResponse(HttpResponseMessage reply, string text)
        {
            StatusCode = (int)reply.StatusCode;
            Message = reply.ReasonPhrase;
            Headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var header in reply.Headers.Concat(reply.Content.Headers))
                Headers[header.Key] = header.Value.ToList();
            DataAsText = text;
        }

        public int StatusCode { get; }

        /// <summary>The reason phrase of the status line.</summary>
        public string Message { get; }

        public Dictionary<string, List<string>> Headers { get; }

        public string DataAsText { get; }

        /// <summary>True for a 2xx status.</summary>
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
    }
}

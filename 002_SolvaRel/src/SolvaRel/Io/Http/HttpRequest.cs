using System;
using System.Collections.Generic;

namespace SolvaRel.Io.Http
{
    /// <summary>
    /// An HTTP request as the requester sends it: address, method, headers and an optional body.
    /// </summary>
    internal sealed class HttpRequest
    {
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Uri Address { get; set; }

        public HttpMethod Method { get; set; }

        public byte[] Payload { get; set; }
    }
}

/*
 * Holds the result of an HTTP call as HttpRequester fills it in. Headers are matched without
 * regard to case, and StatusCode stays Accepted until a real response sets it.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace SolvaRel.Io.Http
{
    internal sealed class Response
    {
        public Response()
        {
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            StatusCode = HttpStatusCode.Accepted;
        }
        public HttpStatusCode StatusCode { get; set; }
        public Uri Address { get; set; }
        public IDictionary<string, string> Headers { get; set; }
        public string Content { get; set; }
    }
}

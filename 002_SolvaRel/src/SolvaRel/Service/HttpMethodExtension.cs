using System;
using SolvaRel.Io.Http;

namespace SolvaRel.Service
{
    internal static class HttpMethodExtension
    {
        public static string GetQUANONEXMethodName(this global::SolvaRel.Io.Http.HttpMethod method)
        {
            switch (method)
            {
                // Only GET and POST are supported; any other method throws.
                case global::SolvaRel.Io.Http.HttpMethod.Get:
                    return "GET";
                case global::SolvaRel.Io.Http.HttpMethod.Post:
                    return "POST";
                default:
                    throw new ArgumentOutOfRangeException(nameof(method), method, null);
            }
        }
    }
}

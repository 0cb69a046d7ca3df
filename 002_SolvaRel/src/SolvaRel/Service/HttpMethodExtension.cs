/*
 * Maps HttpMethod.Get and HttpMethod.Post to the verbs "GET" and "POST"; any other value throws
 * ArgumentOutOfRangeException.
 */
using System;
using SolvaRel.Io.Http;

namespace SolvaRel.Service
{
    internal static class HttpMethodExtension
    {
        public static string GetQUANONEXMethodName(this HttpMethod method)
        {
            switch (method)
            {
                case HttpMethod.Get:
                    return "GET";
                case HttpMethod.Post:
                    return "POST";
                default:
                    throw new ArgumentOutOfRangeException(nameof(method), method, null);
            }
        }
    }
}

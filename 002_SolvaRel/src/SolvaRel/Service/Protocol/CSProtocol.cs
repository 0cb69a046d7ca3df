/*
 * Builds static-file URIs under /v0.1/static/ on the repo's CS host.
 */
using System;

namespace SolvaRel.Service.Protocol
{
    internal static class CSProtocol
    {
        public static Uri GetCSProtocol(this QUANONEXRepo repo, string relPath)
        {
            return GetCSUri(repo.CSHost, relPath);
        }

        internal static Uri GetCSUri(Uri csHost, string relPath)
        {
            return new Uri(csHost, "/v0.1/static/" + RemoveCsPathFlag(relPath));
        }

        private static string RemoveCsPathFlag(string csRefPath)
        {
            // Keeps what follows the first '/': cs_x/a/b.png gives a/b.png. With no '/', IndexOf
            // gives -1, so the whole path is kept.
            return csRefPath.Substring(csRefPath.IndexOf("/", StringComparison.Ordinal) + 1);
        }
    }
}

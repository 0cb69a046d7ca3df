/*
 * Escapes only the last path segment of a URI, leaving earlier segments and any query string as
 * they are.
 */
using System;

namespace SolvaRel.Common
{
    internal static class UriExtensions
    {
        /// <summary>
        /// 获取 escape 后的 url
        /// 文档参考 https://docs.microsoft.com/zh-cn/dotnet/api/system.uri.escapedatastring?view=netframework-4.5
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static Uri GetEscapeUri(this Uri uri)
        {
            var uriStr = uri.ToString();
            var lastSlashIndex = uriStr.LastIndexOf('/');
            // Without a slash there is no segment to isolate, so the URI is returned as is.
            if (lastSlashIndex == -1) return uri;
            var path = uriStr.Substring(0, lastSlashIndex + 1);
            var fileName = uriStr.Substring(lastSlashIndex + 1);
            var name = fileName;
            var suffix = string.Empty;
            // The query starts at the first '?': for .../dir/b c.png?x=1, the name b c.png becomes
            // b%20c.png and ?x=1 is appended unchanged.
            var paramIndex = fileName.IndexOf('?');
            if (paramIndex != -1)
            {
                name = fileName.Substring(0, paramIndex);
                suffix = fileName.Substring(paramIndex);
            }

            uriStr = path + Uri.EscapeDataString(name) + suffix;
            return new Uri(uriStr);
        }
    }
}

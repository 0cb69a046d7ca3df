/*
 * Builds the service endpoints for a repo as extension methods. Each method composes a relative
 * path from repo.Tenant and repo.Container, and GetUri resolves it against repo.QUANONEXHost.
 * CreateHttpRequest then fills one static HttpRequest with JSON headers, a token over the method
 * name and the URI path, and an optional UTF-8 JSON body. Because that request object is shared,
 * every call returns the same instance. A caller must therefore finish sending it before the next
 * call rewrites it.
 */
using System;
using System.Text;
using SolvaRel.Io.Http;
using SolvaRel.Json;
using SolvaRel.Service.Repo;

namespace SolvaRel.Service.Protocol
{
    internal static class QUANONEXProtocol
    {
        private static readonly HttpRequest RequestTemp = new HttpRequest();

        /// <summary>
        /// /v1.0/:tenant_id/resources/:resource_id/meta
        /// </summary>
        public static Uri GetMetaProtocol(this QUANONEXRepo repo, VelnoTixId resourceId)
        {
            // The single-argument form asks for the Ti and Cp parts only.
            return GetMetaProtocol(repo, resourceId, MetaInclude.Ti | MetaInclude.Cp);
        }

        public static Uri GetMetaProtocol(this QUANONEXRepo repo, VelnoTixId resourceId, MetaInclude metaInclude)
        {
            var relPath =
                $"/v1.0/{repo.Tenant}/resources/{resourceId}/meta?container_id={repo.Container}&include={metaInclude.GetString()}";
            return GetUri(repo, relPath);
        }

        public static string GetAllMetaProtocol(this QUANONEXRepo repo, VelnoTixId resourceId)
        {
            // Returns the relative path as a string without resolving it against the host. It asks
            // for version 0, an empty file flag and every include part, written out literally.
            return $"/v1.0/{repo.Tenant}/resources/{resourceId}/meta?res_version=0&ti_file_flag=&container_id={repo.Container}&include=TI,CP,TAG,ST,ACT,RC_CP";
        }

        /// <summary>
        /// /v1.0/:tenant_id/resources/meta/search?container_id=:container_id
        /// </summary>
        public static Uri GetMetasProtocol(this QUANONEXRepo repo)
        {
            var relPath =
                $"/v1.0/{repo.Tenant}/resources/meta/search?container_id={repo.Container}&include=TI,CP&container_strict=false";
            return GetUri(repo, relPath);
        }

        public static Uri GetResourceVersions(this QUANONEXRepo repo, VelnoTixId resourceId, int offset = 0,
            int limit = 20)
        {
            // The $offset and $limit query values default to 0 and 20.
            var relPath =
                $"/v1.0/{repo.Tenant}/resources/{resourceId}/versions?$offset={offset}&$limit={limit}&container_id={repo.Container}";
            return GetUri(repo, relPath);
        }

        /// <summary>
        /// /v1.0/:tenant_id/resources/search
        /// </summary>
        public static Uri GetSearchProtocol(this QUANONEXRepo repo)
        {
            return GetUri(repo, $"/v1.0/{repo.Tenant}/resources/search?container_id={repo.Container}");
        }

        /// <summary>
        /// /v1.0/:tenant_id/resources/keywords/suggestions
        /// </summary>
        public static Uri GetKeywordSuggestionsProtocol(this QUANONEXRepo repo)
        {
            return GetUri(repo, $"/v1.0/{repo.Tenant}/resources/keywords/suggestions?container_id={repo.Container}");
        }

        /// <summary>
        /// /v1.0/:tenant_id/tags, the tags of a dimension; an empty parent gives them all, "0" the top level.
        /// </summary>
        public static Uri GetTagsProtocol(this QUANONEXRepo repo, string tagDimensionId, string parentId, int offset, int limit)
        {
            // Null dimension or parent ids become empty strings before escaping, so both
            // parameters are always present.
            return GetUri(repo,
                $"/v1.0/{repo.Tenant}/tags?container_id={repo.Container}&tag_dimension_id={Uri.EscapeDataString(tagDimensionId ?? string.Empty)}&parent_id={Uri.EscapeDataString(parentId ?? string.Empty)}&$offset={offset}&$limit={limit}");
        }

        /// <summary>
        /// /v1.0/:tenant_id/tags/:tag_id/children; with isAll every tag below, else the direct children.
        /// </summary>
        public static Uri GetChildTagsProtocol(this QUANONEXRepo repo, string tagId, bool isAll, int offset, int limit)
        {
            // tagId has no null fallback, and Uri.EscapeDataString throws on null. isAll is
            // written as the literal true or false.
            return GetUri(repo,
                $"/v1.0/{repo.Tenant}/tags/{Uri.EscapeDataString(tagId)}/children?container_id={repo.Container}&all={(isAll ? "true" : "false")}&$offset={offset}&$limit={limit}");
        }

        /// <summary>
        /// /v1.0/:tenant_id/tags/cascades, the tree below a tag path (tag ids joined by "/").
        /// </summary>
        public static Uri GetTagCascadesProtocol(this QUANONEXRepo repo, string tagPath)
        {
            // Escaping turns each '/' of the tag path into %2F, so the whole path travels as one
            // query value.
            return GetUri(repo,
                $"/v1.0/{repo.Tenant}/tags/cascades?container_id={repo.Container}&tag_path={Uri.EscapeDataString(tagPath ?? string.Empty)}");
        }

        public static Uri GetUri(QUANONEXRepo repo, string relPath)
        {
            return GetUri(repo.QUANONEXHost, relPath);
        }

        internal static Uri GetUri(Uri basePath, string relPath)
        {
            if (string.IsNullOrEmpty(relPath)) throw new ArgumentNullException(nameof(relPath));
            return new Uri(basePath, relPath);
        }


        public static HttpRequest CreateHttpRequest(this QUANONEXRepo repo, Uri uri, HttpMethod requestMethod,
            object payload = null, string sdpAppId = "")
        {
            var request = RequestTemp;

            // Cleared first so headers and payload from the previous use of the shared request do
            // not carry over.
            request.Headers.Clear();
            request.Payload = null;

            request.Address = uri;

            request.Method = requestMethod;

            request.Headers["Accept"] = "application/json";

            request.Headers["Content-Type"] = "application/json";

            // Uri.AbsolutePath excludes the query string, so the token covers the method and path
            // but none of the query parameters.
            request.Headers["Authorization"] =
                "token " + GetToken(repo, requestMethod.GetQUANONEXMethodName(), uri.AbsolutePath);

            if (!string.IsNullOrEmpty(sdpAppId))
                request.Headers["sdp-app-id"] = sdpAppId;

            // Without a payload the request has no body, since Payload was reset above.
            if (payload == null) return request;
            var json = JsonUtility.ToJson(payload);
            request.Payload = Encoding.UTF8.GetBytes(json);
            return request;
        }


        internal static string GetToken(this QUANONEXRepo repo, string httpMethod, string absoluteUrl)
        {
            // Passes the repo's tenant, access key and secret key, with the method and path, to
            // the shared Authorization instance.
            return Authorization.Instance.GetToken(repo.Tenant, httpMethod, absoluteUrl, repo.AccessKey, repo.SecretKey);
        }
    }
}

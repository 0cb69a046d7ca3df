/*
 * Each query builds one service HTTP request from the repository and awaits the service request
 * taken from the context, with the reply read into the result type. Searches and keyword
 * suggestions post a body and may carry an app id. Versions, tags, cascades and single metadata
 * are gets. Every method funnels through the private RequestAsync, so headers and signing come
 * from the repository's CreateHttpRequest in one place.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using SolvaRel.Io.Http;
using SolvaRel.Main;
using SolvaRel.Service.Protocol;

namespace SolvaRel.Service.Query
{
    /// <summary>
    /// Queries on the asset service: versions, tags, searches, keyword suggestions and one
    /// resource's metadata. Nothing is kept in memory.
    /// </summary>
    internal class QUANONEXQuery : INDRQuery
    {
        private readonly INDRServiceRequest _request;

        public QUANONEXQuery(IContext context)
        {
            _request = context.GetService<INDRServiceRequest>();
        }

        public async UniTask<List<VelnoTixId>> GetResourceVersionsAsync(QUANONEXRepo repo, VelnoTixId resourceId, int offset = 0, int limit = 20)
        {
            var response = await RequestAsync<QueryResMetasResponse>(repo, repo.GetResourceVersions(resourceId, offset, limit), HttpMethod.Get);
            // Each item's ResId becomes a VelnoTixId through the implicit string conversion. A
            // null response gives a null list, not an empty one.
            return response?.Items.Select(item => (VelnoTixId)item.ResId).ToList();
        }

        public UniTask<TagCascades> GetTagCascadesAsync(QUANONEXRepo repo, string tagPath)
        {
            return RequestAsync<TagCascades>(repo, repo.GetTagCascadesProtocol(tagPath), HttpMethod.Get);
        }

        /// <summary>
        /// The default limit of 5000 fetches a large page in one call; offset and limit page
        /// through larger sets.
        /// </summary>
        public UniTask<QueryTagsResponse> GetTagsAsync(QUANONEXRepo repo, string tagId, bool isAll = false, int offset = 0, int limit = 5000)
        {
            return RequestAsync<QueryTagsResponse>(repo, repo.GetChildTagsProtocol(tagId, isAll, offset, limit), HttpMethod.Get);
        }

        public UniTask<QueryTagsResponse> GetTagsFromTagDimensionAsync(QUANONEXRepo repo, string tagDimensionId, bool isAll = false, int offset = 0, int limit = 5000)
        {
            // As in QUANONEXTagsRequest: all the dimension's tags, or only its top level ("0").
            return RequestAsync<QueryTagsResponse>(repo, repo.GetTagsProtocol(tagDimensionId, isAll ? string.Empty : "0", offset, limit), HttpMethod.Get);
        }

        /// <summary>
        /// Forwards with an empty app id, so this plain search sends the same body as the
        /// keyword-recording one, only without an app.
        /// </summary>
        public UniTask<QueryResMetasResponse> GetResourceMetasAsync(QUANONEXRepo repo, string qglFilter, string notFilter, int nOffset = 0, int limit = 500)
        {
            return GetResourceMetasAndRecordKeywordAsync(repo, string.Empty, qglFilter, notFilter, nOffset, limit);
        }

        /// <summary>
        /// The search, sent for the app, which records the keywords searched.
        /// </summary>
        public UniTask<QueryResMetasResponse> GetResourceMetasAndRecordKeywordAsync(QUANONEXRepo repo, string sdpAppId, string qglFilter, string notFilter, int nOffset = 0, int limit = 500)
        {
            // Include asks for the generic metadata parts, the same set GetResourceMeta uses by
            // default, so search items and single lookups carry matching metadata.
            var body = new ResSearchRequestBody
            {
                Offset = nOffset,
                Limit = limit,
                Include = MetaIncludeExtension.Generic.GetString(),
                Filter = qglFilter,
                NotFilter = notFilter
            };
            return RequestAsync<QueryResMetasResponse>(repo, repo.GetSearchProtocol(), HttpMethod.Post, body, sdpAppId);
        }

        public UniTask<List<string>> GetKeywordEvritra(QUANONEXRepo repo, string sdpAppId, string keyword, int limit = 15)
        {
            // The caller's limit becomes Size, 15 suggestions by default.
            var body = new QUANONEXEvritraRequest { Size = limit, Keyword = keyword };
            return RequestAsync<List<string>>(repo, repo.GetKeywordSuggestionsProtocol(), HttpMethod.Post, body, sdpAppId);
        }

        public UniTask<ResourceMeta> GetResourceMeta(QUANONEXRepo repo, VelnoTixId resourceId)
        {
            return GetResourceMeta<ResourceMeta>(repo, resourceId, MetaIncludeExtension.Generic);
        }

        public UniTask<T> GetResourceMeta<T>(QUANONEXRepo repo, VelnoTixId resourceId, MetaInclude metaInclude) where T : ResourceMeta
        {
            // The caller picks T, any ResourceMeta type, and metaInclude decides which parts of
            // the metadata the service returns.
            return RequestAsync<T>(repo, repo.GetMetaProtocol(resourceId, metaInclude), HttpMethod.Get);
        }

        /// <summary>
        /// Kept as a no-op so existing calls still compile, with an obsolete warning, and do
        /// nothing.
        /// </summary>
        [System.Obsolete("为保证数据实时性，不在内存缓存元数据")]
        public void ClearCache()
        {
        }

        /// <summary>
        /// Null when the request fails.
        /// </summary>
        private UniTask<T> RequestAsync<T>(QUANONEXRepo repo, System.Uri uri, HttpMethod method, object payload = null, string sdpAppId = "") where T : class
        {
            // Gets pass no payload, and sdpAppId defaults to an empty string when a query has no
            // app.
            return _request.RequestAsync<T>(repo.CreateHttpRequest(uri, method, payload, sdpAppId));
        }
    }
}

/*
 * Builds a service HTTP request from the repository and one of its protocol addresses, then passes
 * it to the service request taken from the context. Single and batch metadata are awaited, while
 * searches and tag listings report back through callbacks. A null search or tag-list reply still
 * reaches its callback as a response marked unsuccessful. Tag cascades are passed on as received,
 * a null batch reply throws, and a null single reply gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using SolvaRel.Io.Http;
using SolvaRel.Main;
using SolvaRel.Service.Protocol;

namespace SolvaRel.Service.Query
{
    /// <summary>
    /// Asks the asset service for metadata, tags and searches, through the service request.
    /// </summary>
    internal class MetaRequester : IMetaRequester
    {
        private readonly INDRServiceRequest _request;

        public MetaRequester(IContext context)
        {
            _request = context.GetService<INDRServiceRequest>();
        }

        /// <summary>
        /// Null when the service has no such resource.
        /// </summary>
        public async UniTask<VelnoTix> GetAsync(QUANONEXRepo repo, VelnoTixId id)
        {
            // The null-conditional call turns a null reply into a null result; QUANONEXRequest
            // checks for that and raises AssetNotFoundException.
            var meta = await _request.RequestAsync<VelnoTixMeta>(repo.CreateHttpRequest(repo.GetMetaProtocol(id), HttpMethod.Get));
            return meta?.Create();
        }

        public async UniTask<BatchMetasRequestResponse> GetBatchAsync(QUANONEXRepo repo, IEnumerable<VelnoTixId> resourceIds)
        {
            // Each id is sent as its text through the explicit string conversion. A null
            // resourceIds throws here, as LINQ Select does, before any request goes out.
            var items = resourceIds.Select(id => new BatchMetasRequestItem((string)id)).ToList();
            var response = await _request.RequestAsync<BatchMetasRequestResponse>(
                repo.CreateHttpRequest(repo.GetMetasProtocol(), HttpMethod.Post, items));
            // Unlike the single lookup, a batch that cannot be read is an exception rather than a
            // null result.
            return response ?? throw new Io.QUANONEXRequestException($"batch metadata of {repo} could not be read.");
        }

        public void GetResListByCategoryTag(QUANONEXRepo repo, ResSearchRequestBody body, Action<QueryResMetasResponse> finished)
        {
            // A null finished callback is allowed, and the request is then sent with no one told
            // of the result.
            _request.Request(repo.CreateHttpRequest(repo.GetSearchProtocol(), HttpMethod.Post, body), (QueryResMetasResponse response) =>
                finished?.Invoke(response ?? new QueryResMetasResponse { IsSuccess = false, ErrorMsg = "请求有错误" }));
        }

        public void GetTagCascades(QUANONEXRepo repo, string tagPath, Action<TagCascades> onReceived)
        {
            // onReceived gets the reply as it is, with no unsuccessful response put in place of a
            // null one.
            _request.Request(repo.CreateHttpRequest(repo.GetTagCascadesProtocol(tagPath), HttpMethod.Get), onReceived);
        }

        public void GetChildTagsList(QUANONEXRepo repo, string tagId, int offset, int limit, bool isAll, Action<QueryTagsResponse> finished)
        {
            // Both tag listings go through RequestTags, so a failure reaches the caller in the
            // same form for either.
            RequestTags(repo.CreateHttpRequest(repo.GetChildTagsProtocol(tagId, isAll, offset, limit), HttpMethod.Get), finished);
        }

        public void GetTagsList(QUANONEXRepo repo, string tagDimensionId, string parentId, int offset, int limit, Action<QueryTagsResponse> finished)
        {
            RequestTags(repo.CreateHttpRequest(repo.GetTagsProtocol(tagDimensionId, parentId, offset, limit), HttpMethod.Get), finished);
        }

        private void RequestTags(HttpRequest request, Action<QueryTagsResponse> finished)
        {
            // A failed request reaches the caller as a response with bSuccess false.
            _request.Request(request, (QueryTagsResponse response) =>
                finished?.Invoke(response ?? new QueryTagsResponse { bSuccess = false, errorMsg = "请求有错误" }));
        }
    }
}

/*
 * Fetches resource details for a tenant and container, one id or a batch, taking entries from
 * NetResInfoMgr's cache first and requesting only the missing ids over HTTP. Each public call
 * builds a QUANONEXRepo from the tenant's AK and SK keys and hands it to an internal method. That
 * method checks the cache, builds the request with QUANONEXProtocol and sends it through the
 * shared INDRServiceRequest. Responses are turned into VelnoTix by VelnoTixMetaExtension.Create
 * and written back to the cache, so a later call for the same id needs no request.
 */
using System.Linq;

namespace SolvaRel.Service.Query
{
    /// <summary>
    /// 查询相关接口
    /// </summary>
    internal class QUANONEXService : INDRService
    {
        /// <summary>
        /// The request sender shared by every call; RequestTimeout reads and writes its setting
        /// directly.
        /// </summary>
        private readonly INDRServiceRequest _quanonexRequest;

        public QUANONEXService(Main.IContext context)
        {
            _quanonexRequest = context.GetService<INDRServiceRequest>();
        }

        /// <summary>
        /// Takes the sender directly, so code inside the assembly can supply its own
        /// INDRServiceRequest.
        /// </summary>
        internal QUANONEXService(INDRServiceRequest request)
        {
            _quanonexRequest = request;
        }

        /// <summary>
        /// 请求延迟时间设置
        /// </summary>
        public int RequestTimeout { get => _quanonexRequest.RequestTimeout; set => _quanonexRequest.RequestTimeout = value; }

        /// <summary>
        /// 获取资源详情
        /// </summary>
        /// <param name="resourceId">资源身份id</param>
        /// <param name="tenant">租户标识</param>
        /// <param name="container">库标识</param>
        /// <param name="onCompleted">VelnoTix是null或空的 就是没找到  string非空的是错误提示</param>
        public void GetMeta(string resourceId, string tenant, string container, System.Action<VelnoTix, string> onCompleted)
        {
            // A null or empty id reports an error at once, with no cache lookup and no request.
            if (string.IsNullOrEmpty(resourceId))
            {
                onCompleted?.Invoke(null, "resourceId为空");
            }
            else
            {
                var tenantInfo = GarreLor.TenantInfoMgr.Instance.GetTenantInfo();
                var repo = new QUANONEXRepo(tenant, container, tenantInfo.AK_Key, tenantInfo.SK_Key);
                GetMetaInternal(resourceId, onCompleted, repo);
            }
        }

        private void GetMetaInternal(string resourceId, System.Action<VelnoTix, string> onCompleted, QUANONEXRepo repo)
        {
            // The id string is cast to VelnoTixId and back, so cache lookups and writes use the
            // same form of the key.
            VelnoTixId resourceIdObj = (VelnoTixId)resourceId;
            GarreLor.NetResInfoMgr mgr = GarreLor.NetResInfoMgr.Instance;
            VelnoTix result = mgr.FindVelnoTixInfo(resourceIdObj.ToString());
            // A cache hit calls onCompleted synchronously, before GetMeta returns.
            if (result != null)
            {
                onCompleted?.Invoke(result, string.Empty);
            }
            else
            {
                // A single lookup is a GET whose protocol is built from the repo and the id.
                var httpRequest = Protocol.QUANONEXProtocol.CreateHttpRequest(repo, Protocol.QUANONEXProtocol.GetMetaProtocol(repo, resourceIdObj), Io.Http.HttpMethod.Get);
                _quanonexRequest.Request(httpRequest, (VelnoTixMeta info) =>
                {
                    // With no callback, the response is dropped and the cache is not updated
                    // either.
                    if (onCompleted != null)
                    {
                        VelnoTix resource = null;
                        if (info != null) resource = VelnoTixMetaExtension.Create(info);
                        // A null resource is also stored under the id when the response is null.
                        mgr.AddNetInfo(resourceIdObj.ToString(), resource);
                        // A null response means the request failed (or the id is unknown), and it
                        // comes with an error string, as GetMetas gives.
                        onCompleted(resource, info == null ? "请求有错误" : string.Empty);
                    }
                });
            }
        }

        /// <summary>
        /// 批量获取资源详情
        /// </summary>
        /// <param name="tenant">租户标识</param>
        /// <param name="container">库标识</param>
        /// <param name="finished">
        /// 第一个参数是获取到的资源
        /// 第二个参数是请求失败的资源
        /// 第三个是错误结果
        /// </param>
        public void GetMetas(System.Collections.Generic.List<string> resourceIds, string tenant,
            string container, System.Action<
                System.Collections.Generic.List<VelnoTix>,
                System.Collections.Generic.List<Protocol.BatchMetasRequestError>,
                string> finished)
        {
            var tenantInfo = GarreLor.TenantInfoMgr.Instance.GetTenantInfo();
            var repo = new QUANONEXRepo(tenant, container, tenantInfo.AK_Key, tenantInfo.SK_Key);
            // An empty list ends in the cache-only branch and reports two empty lists with an
            // empty error string.
            GetMetasInternal(repo, resourceIds, finished);

        }

        private void GetMetasInternal(
            QUANONEXRepo repo,
            System.Collections.Generic.List<string> resourceIds, System.Action<
                System.Collections.Generic.List<VelnoTix>,
                System.Collections.Generic.List<Protocol.BatchMetasRequestError>,
                string> finished)
        {
            // Ids are cast to VelnoTixId and back to string, so cache keys take the same form as
            // in GetMeta; ToList runs the casts only once.
            System.Collections.Generic.IEnumerable<VelnoTixId> idsObjs = resourceIds.Select(id => (VelnoTixId)id).ToList();
            System.Collections.Generic.List<Protocol.BatchMetasRequestItem> requestParam
                = new System.Collections.Generic.List<Protocol.BatchMetasRequestItem>();
            System.Collections.Generic.List<VelnoTix> result = new System.Collections.Generic.List<VelnoTix>();
            System.Collections.Generic.List<Protocol.BatchMetasRequestError> failed = new System.Collections.Generic.List<Protocol.BatchMetasRequestError>();
            var mgr = GarreLor.NetResInfoMgr.Instance;
            // Splits the ids: for A, B and C with only B cached, result starts as [B] and the POST
            // body holds A and C.
            foreach (var item in idsObjs)
            {
                var ndRes = mgr.FindVelnoTixInfo((string)item);
                if (ndRes != null)
                {
                    result.Add(ndRes);
                }
                else
                {
                    requestParam.Add(new Protocol.BatchMetasRequestItem((string)item));
                }

            }

            // When every id was cached, finished is called synchronously and no request is sent.
            if (requestParam.Count == 0)
            {
                finished?.Invoke(result, failed, string.Empty);
            }
            else
            {
                var httpRequest = Protocol.QUANONEXProtocol.CreateHttpRequest(repo, Protocol.QUANONEXProtocol.GetMetasProtocol(repo), Io.Http.HttpMethod.Post, requestParam);

                _quanonexRequest.Request(httpRequest, (Protocol.BatchMetasRequestResponse info) =>
                {
                    // With no callback, the response is ignored and nothing is cached.
                    if (finished == null) return;
                    System.String error = System.String.Empty;
                    // On a failed request, finished still gets the cached resources, and failed
                    // stays empty.
                    if (info == null)
                    {
                        error = "请求有错误";
                        finished(result, failed, error);
                    }
                    else
                    {
                        // Each meta is cached under its own id field and appended after the cached
                        // ones, so result order is cached first, then server order, not the order
                        // of resourceIds.
                        foreach (VelnoTixMeta item in info.success)
                        {
                            var ndres = VelnoTixMetaExtension.Create(item);
                            mgr.AddNetInfo(item.id, ndres);
                            result.Add(ndres);
                        }
                        failed.AddRange(info.fail);
                        // On a partial failure, the successes are still delivered along with the
                        // failed entries and the error text.
                        if (info.fail.Count != 0) error = "请求有错误";
                        finished(result, failed, error);
                    }
                });
            }
        }
    }
}

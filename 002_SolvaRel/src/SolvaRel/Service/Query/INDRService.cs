/*
 * Fetches resource metadata by string id, tenant and container, reporting through callbacks. A
 * single fetch yields a meta and an error string; a batch yields a list of metas, per-item errors
 * and an error string.
 */
using System;
using System.Collections.Generic;
namespace SolvaRel.Service.Query
{
    internal interface INDRService
    {
        /// <summary>
        /// 获取元数据请求超时时间
        /// </summary>
        int RequestTimeout { get; set; }

        void GetMeta(string resourceId, string tenant, string container, Action<VelnoTix, string> onCompleted);

        void GetMetas(List<string> resourceIds, string tenant, string container, Action<List<VelnoTix>, List<Protocol.BatchMetasRequestError>, string> finished);
    }
}

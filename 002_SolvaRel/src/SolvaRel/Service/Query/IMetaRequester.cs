using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace SolvaRel.Service.Query
{
    /// <summary>
    /// 资源元数据请求
    /// </summary>
    internal interface IMetaRequester
    {
        /// <summary>
        /// 请求单个资源的元数据
        /// </summary>
        UniTask<VelnoTix> GetAsync(QUANONEXRepo repo, VelnoTixId id);

        /// <summary>
        /// 请求多个资源的元数据
        /// </summary>
        UniTask<Protocol.BatchMetasRequestResponse>
            GetBatchAsync(QUANONEXRepo repo, IEnumerable<VelnoTixId> resourceIds);
    }
}

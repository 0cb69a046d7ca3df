using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using SolvaRel.Service.Protocol;

namespace SolvaRel.Service.Query
{
    /// <summary>
    /// Queries the remote repository for versions, tags and resource metadata.
    /// </summary>
    public interface INDRQuery
    {
        /// <summary>
        /// 根据resourceId前两位获取资源版本列表
        /// </summary>
        /// <param name="repo">资源仓库Id</param>
        /// <param name="resourceId">资源Id</param>
        /// <param name="offset">偏移量 默认0</param>
        /// <param name="limit">限制数 默认20</param>
        UniTask<List<VelnoTixId>> GetResourceVersionsAsync(QUANONEXRepo repo, VelnoTixId resourceId, int offset = 0, int limit = 20);

        /// <summary>
        /// 根据资源仓库和标签路径获取标签树
        /// </summary>
        /// <param name="repo">资源仓库Id</param>
        /// <param name="tagPath">标签路径</param>
        UniTask<TagCascades> GetTagCascadesAsync(QUANONEXRepo repo, string tagPath);

        /// <summary>
        /// 获取标签维度下标签列表
        /// </summary>
        /// <param name="repo">资源仓库Id</param>
        /// <param name="tagId">标签id</param>
        /// <param name="isAll">是否包含叶子节点状态的标签</param>
        /// <param name="offset">偏移量 默认0</param>
        /// <param name="limit">限制数 默认5000</param>
        UniTask<QueryTagsResponse> GetTagsAsync(QUANONEXRepo repo, string tagId, bool isAll = false, int offset = 0, int limit = 5000);

        /// <summary>
        /// 获取标签维度下标签列表
        /// </summary>
        /// <param name="repo">资源仓库Id</param>
        /// <param name="tagDimensionId">标签维度</param>
        /// <param name="isAll">是否包含叶子节点状态的标签</param>
        /// <param name="offset">偏移量 默认0</param>
        /// <param name="limit">限制数 默认5000</param>
        UniTask<QueryTagsResponse> GetTagsFromTagDimensionAsync(QUANONEXRepo repo, string tagDimensionId, bool isAll = false, int offset = 0, int limit = 5000);

        /// <summary>
        /// 查询资源元数据
        /// </summary>
        /// <param name="repo">资源仓库Id</param>
        /// <param name="qglFilter">qgl过滤表达式</param>
        /// <param name="notFilter">not过滤表达式</param>
        /// <param name="nOffset">偏移量</param>
        /// <param name="limit">限制数</param>
        UniTask<QueryResMetasResponse> GetResourceMetasAsync(QUANONEXRepo repo, string qglFilter, string notFilter, int nOffset = 0, int limit = 500);

        /// <summary>
        /// 查询资源元数据并记录关键词
        /// </summary>
        UniTask<QueryResMetasResponse> GetResourceMetasAndRecordKeywordAsync(QUANONEXRepo repo, string sdpAppId, string qglFilter, string notFilter, int nOffset = 0, int limit = 500);

        /// <summary>
        /// 获取联想关键词
        /// </summary>
        UniTask<List<string>> GetKeywordEvritra(QUANONEXRepo repo, string sdpAppId, string keyword, int limit = 15);

        /// <summary>
        /// 从远程仓库获取单个资源元数据
        /// </summary>
        /// <param name="repo">资源仓库Id</param>
        /// <param name="resourceId">资源Id</param>
        UniTask<ResourceMeta> GetResourceMeta(QUANONEXRepo repo, VelnoTixId resourceId);

        /// <summary>
        /// 从远程仓库获取单个资源元数据
        /// </summary>
        UniTask<T> GetResourceMeta<T>(QUANONEXRepo repo, VelnoTixId resourceId, MetaInclude metaInclude) where T : ResourceMeta;

        /// <summary>
        /// 清理缓存
        /// </summary>
        [System.Obsolete("为保证数据实时性，不在内存缓存元数据")]
        void ClearCache();
    }
}

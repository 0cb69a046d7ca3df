using System;
using SolvaRel.Service;

namespace SolvaRel.Cache
{
    /// <summary>
    /// 拿路径,
    /// 根据资源id拿本地存储路径
    /// </summary>
    internal interface ICachingPath
    {
        /// <summary>
        /// 本地缓存路径
        /// </summary>
        string CachePath { get; set; }

        /// <summary>
        /// 获取资源本地缓存目录
        /// </summary>
        string GetResourceDir(VelnoTixId resourceId);

        /// <summary>
        /// 获取本地资源元数据缓存文件路径
        /// </summary>
        string GetMetadataPath(VelnoTixId resourceId);

        /// <summary>
        /// 获取本地资源文件缓存文件路径
        /// </summary>
        string GetAssetPath(VelnoTixId resourceId, string fileName);

        /// <summary>
        /// 获取资源本地缩略图缓存路径
        /// </summary>
        string GetThumbnailPath(VelnoTixId resourceId, string fileName);

        /// <summary>
        /// 自定义缓存目录，如果不为空，
        /// GetResourceDir
        /// GetMetadataPath
        /// GetAssetPath
        /// GetThumbnailPath
        /// 方法不使用默认方式
        /// </summary>
        Func<VelnoTixId, string> CustomResourceDirectory { get; set; }
    }
}

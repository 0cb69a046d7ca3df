using SolvaRel.Cache;

namespace SolvaRel.Config
{
    /// <summary>
    /// Archive store settings; off by default, and sizes are not validated here.
    /// </summary>
    public class ZipConfig
    {
        /// <summary>
        /// 是否启用压缩文件系统。
        /// 如果启用，资源将会被下载到压缩文件中并缓存。
        /// 这能极大的减小资源对磁盘占用空间。
        /// 需要从网络下载压缩文件时，请使用<see cref="IResources.GetSrcZipPath"/>获取下载地址。
        /// 进行整体拷贝，迁移等操作时，需要使用<see cref="IResources.GetSrcZipPath"/>，
        /// 和<see cref="IResources.GetPackingFileBaseDir"/>拷贝整个cache目录，
        /// 切勿直接使用<see cref="IResources.GetWorkingDir"/>进行拷贝。
        /// </summary>
        public bool Enable { get; set; } = false ;

        /// <summary>
        /// 存放打包文件的目录(绝对路径)，默认为 Application.persistentDataPath/QUANONEX"
        /// </summary>
        public string PackingFileBaseDir { get; set; } = CachingPath.GetDefaultCachePath();

        /// <summary>
        /// 单个压缩文件最大容量，默认512M。
        /// </summary>
        public long PackMaxLength { get; set; } = 512 * 1024 * 1024;

        /// <summary>
        /// 子文件大小限制，默认16MB，小文件超过此限制将直接下载
        /// </summary>
        public int PackingFileMaxLength { get; set; } = 16 * 1024 * 1024;
    }
}

/*
 * Holds mutable client settings: cache root, download concurrency, packing limits, request
 * timeout, and the hosts and default repository. Setters throw on null, empty or out-of-range
 * values, so the stored values stay within their rules. Defaults match the release environment,
 * and SwitchToRelease or SwitchToBeta replace both hosts and the repository together, taking the
 * hosts from EnvConfig but using the new material repositories.
 */
using System;
using SolvaRel.Cache;
using SolvaRel.Service;

namespace SolvaRel.Config
{
    public class QUANONEXConfig
    {
        /// <summary>
        /// 默认为 Application.persistentDataPath/QUANONEX"
        /// 根目录,绝对路径
        /// </summary>
        public string CachePath
        {
            get => _cachePath;
            // Empty strings throw just as null does.
            set => _cachePath = !string.IsNullOrEmpty(value) ? value : throw new ArgumentNullException();
        }
        private string _cachePath = CachingPath.GetDefaultCachePath();

        /// <summary>
        /// 最大并发下载数
        /// </summary>
        public int MaxConcurrentDownload
        {
            get => _maxConcurrentDownload;
            // Zero and negatives throw, so the limit is at least 1.
            set => _maxConcurrentDownload = value > 0 ? value : throw new ArgumentOutOfRangeException($"MaxConcurrentDownload {MaxConcurrentDownload} positive number required.");
        }
        /// <summary>
        /// Default used until a positive value is assigned.
        /// </summary>
        private int _maxConcurrentDownload = 8;

        /// <summary>
        /// 打包多个小文件为一个大文件(.unity)功能，默认关闭
        /// </summary>
        public bool EnablePack { get; set; } = false;

        /// <summary>
        /// 单个大文件最大字节数，默认512MB
        /// </summary>
        public long PackedFileMaxLength { get; set; } = 512 * 1024 * 1024;

        /// <summary>
        /// 子文件大小限制，默认16MB，小文件超过此限制将直接下载
        /// </summary>
        public int PackingFileMaxLength { get; set; } = 16 * 1024 * 1024;

        /// <summary>
        /// 不需要打包的文件扩展名，多个扩展名用;分割
        /// </summary>
        public string UnPackFileExtensions { get; set; } = null;

        /// <summary>
        /// QUANONEX API域名
        /// </summary>
        public Uri QUANONEXHost
        {
            get => _quanonexHost;
            // Null throws, so QUANONEXHost, CSHost and DefaultRepo are never null.
            set => _quanonexHost = value ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// CS域名 /// </summary>
        public Uri CSHost
        {
            get => _csHost;
            set => _csHost = value ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// HTTP请求的超时时间，以毫秒为单位
        /// </summary>
        public int HttpRequestTimeout
        {
            get => _httpRequestTimeout;
            // Zero is accepted, unlike MaxConcurrentDownload; only negatives throw.
            set => _httpRequestTimeout = value >= 0 ? value : throw new ArgumentOutOfRangeException($"HttpRequestTimeout {HttpRequestTimeout} non-negative number required.");
        }
        
        /// <summary>
        /// Left at 0 unless set.
        /// </summary>
        private int _httpRequestTimeout;

        
        /// <summary>
        /// NDR默认仓库
        /// </summary>
        public QUANONEXRepo DefaultRepo
        {
            get => _defaultRepo;
            set => _defaultRepo = value ??  throw new ArgumentNullException();
        }

        public void SwitchToRelease()
        {
            QUANONEXHost = EnvConfig.ReleaseQUANONEXHost;
            CSHost = EnvConfig.ReleaseCSHost;
            // Release pairs with ReleaseNewMaterialRepo here, not EnvConfig's ReleaseMaterialRepo.
            DefaultRepo = QUANONEXRepo.ReleaseNewMaterialRepo;
        }
        
        public void SwitchToBeta()
        {
            QUANONEXHost = EnvConfig.BetaQUANONEXHost;
            CSHost = EnvConfig.BetaCSHost;
            DefaultRepo = QUANONEXRepo.BetaNewMaterialRepo;
        }
                
        /// <summary>
        /// These initializers give the same three values SwitchToRelease sets, so a fresh instance
        /// already targets release without calling it.
        /// </summary>
        private Uri _quanonexHost = EnvConfig.ReleaseQUANONEXHost;

        private Uri _csHost = EnvConfig.ReleaseCSHost;

        private QUANONEXRepo _defaultRepo = QUANONEXRepo.ReleaseNewMaterialRepo;
    }
}

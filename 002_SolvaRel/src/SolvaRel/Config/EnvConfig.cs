using System;
using SolvaRel.Service;

namespace SolvaRel.Config
{
    /// <summary>
    /// 接口服务环境配置，根据实际情况切换
    /// Each host can be pointed elsewhere by a setting: the environment variable named beside it.
    /// </summary>
    public class EnvConfig
    {
        /// <summary>
        /// QUANONEX API正式域名
        /// </summary>
        public static readonly Uri ReleaseQUANONEXHost = new Uri(Environment.GetEnvironmentVariable("QUANONEX_RELEASE_HOST") ?? "https://quanonex-gateway.release.example");
        
        /// <summary>
        /// CS正式域名
        /// </summary>
        public static readonly Uri ReleaseCSHost = new Uri(Environment.GetEnvironmentVariable("QUANONEX_RELEASE_CS_HOST") ?? "https://cs.release.example");
        
        /// <summary>
        /// QUANONEX API测试域名
        /// </summary>
        public static readonly Uri BetaQUANONEXHost = new Uri(Environment.GetEnvironmentVariable("QUANONEX_BETA_HOST") ?? "https://quanonex-gateway.beta.example");
        
        /// <summary>
        /// CS测试域名
        /// </summary>
        public static readonly Uri BetaCSHost = new Uri(Environment.GetEnvironmentVariable("QUANONEX_BETA_CS_HOST") ?? "https://cs.beta.example");        
        
        /// <summary>
        /// New instances start on the release hosts and repository.
        /// </summary>
        public EnvConfig() { SwitchToRelease(); }
        
        /// <summary>
        /// QUANONEX API域名
        /// </summary>
        public Uri QUANONEXHost
        {
            get => _quanonexHost;
            // Null hosts are rejected so the environment is never half set.
            set => _quanonexHost = value ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// CS域名
        /// </summary>
        public Uri CSHost
        {
            get => _csHost;
            set => _csHost = value ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// NDR默认仓库
        /// </summary>
        public QUANONEXRepo DefaultRepo
        {
            get => _materialRepo;
            set => _materialRepo = value ??  throw new ArgumentNullException();
        }

        /// <summary>
        /// Sets the QUANONEX host, CS host and repository together so they always belong to one
        /// environment.
        /// </summary>
        public void SwitchToRelease()
        {
            QUANONEXHost = ReleaseQUANONEXHost;
            CSHost = ReleaseCSHost;
            DefaultRepo = QUANONEXRepo.ReleaseMaterialRepo;
        }
        
        /// <summary>
        /// Beta counterpart; QUANONEXConfig uses the newer material repositories instead of these.
        /// </summary>
        public void SwitchToBeta()
        {
            QUANONEXHost = BetaQUANONEXHost;
            CSHost = BetaCSHost;
            DefaultRepo = QUANONEXRepo.BetaMaterialRepo;
        }
        
        private Uri _quanonexHost;

        private Uri _csHost;

        private QUANONEXRepo _materialRepo;
    }
}

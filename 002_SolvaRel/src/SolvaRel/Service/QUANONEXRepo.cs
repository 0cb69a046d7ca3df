using System;

namespace SolvaRel.Service
{
    /// <summary>
    /// NDR资源仓库。A repository on the asset service: its tenant, container and keys, and the
    /// hosts it is reached on. Hosts left unset follow the defaults.
    /// </summary>
    public class QUANONEXRepo
    {
        /// <summary>
        /// QUANONEX API默认域名
        /// </summary>
        public static Uri DefaultQUANONEXHost { get; set; } = Config.EnvConfig.ReleaseQUANONEXHost;

        /// <summary>
        /// CS默认域名
        /// </summary>
        public static Uri DefaultCSHost { get; set; } = Config.EnvConfig.ReleaseCSHost;

        /// <summary>
        /// The built-in repositories. Their tenant, container and keys come from a setting: the
        /// environment variable named here, holding "tenant;container;accessKey;secretKey".
        /// </summary>
        public static QUANONEXRepo ReleaseMaterialRepo { get; } = FromSetting("QUANONEX_RELEASE_MATERIAL_REPO");

        public static QUANONEXRepo BetaMaterialRepo { get; } = FromSetting("QUANONEX_BETA_MATERIAL_REPO");

        public static QUANONEXRepo ReleaseNewMaterialRepo { get; } = FromSetting("QUANONEX_RELEASE_NEW_MATERIAL_REPO");

        public static QUANONEXRepo BetaNewMaterialRepo { get; } = FromSetting("QUANONEX_BETA_NEW_MATERIAL_REPO");

        /// <summary>
        /// 默认仓库。Declared after the built-in repositories, so that it starts on the release one.
        /// </summary>
        public static QUANONEXRepo DefaultRepo { get; set; } = ReleaseNewMaterialRepo;

        private Uri _quanonexHost;
        private Uri _csHost;

        public QUANONEXRepo(string tenant, string container, string accessKey, string secretKey)
        {
            Tenant = tenant;
            Container = container;
            AccessKey = accessKey;
            SecretKey = secretKey;
        }

        public string Tenant { get; }

        public string Container { get; }

        public string AccessKey { get; }

        public string SecretKey { get; }

        public Uri QUANONEXHost
        {
            get => _quanonexHost ?? DefaultQUANONEXHost;
            set => _quanonexHost = value;
        }

        public Uri CSHost
        {
            get => _csHost ?? DefaultCSHost;
            set => _csHost = value;
        }

        private static QUANONEXRepo FromSetting(string variable)
        {
            var parts = (Environment.GetEnvironmentVariable(variable) ?? string.Empty).Split(';');
            string Part(int i) => i < parts.Length ? parts[i] : string.Empty;
            return new QUANONEXRepo(Part(0), Part(1), Part(2), Part(3));
        }

        public override string ToString()
        {
            return $"{Tenant}/{Container}";
        }
    }
}

using SolvaRel.Load;
using SolvaRel.Tag;
using SolvaRel.Vfs.Pack;

namespace SolvaRel.Config
{
    /// <summary>
    /// 寻址配置
    /// </summary>
    public interface IConfig
    {
        /// <summary>
        /// 获取Zip配置
        /// </summary>
        ZipConfig ZipConfig { get; }
    }
}

/*
 * Supplies an IConfig whose zip settings begin at ZipConfig's defaults.
 */
namespace SolvaRel.Config
{
    internal class DefaultConfig : IConfig
    {
        public ZipConfig ZipConfig { get; } = new ZipConfig();
    }
}

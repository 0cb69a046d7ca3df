using System.Collections.Generic;

namespace SolvaRel.Main
{
    /// <summary>
    /// Supplies the service objects registered at startup.
    /// </summary>
    internal interface IConfiguration
    {
        /// <summary>
        /// Objects are untyped here; IContext looks them up by type.
        /// </summary>
        IEnumerable<object> Services { get; }
    }
}

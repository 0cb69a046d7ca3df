using System.Collections.Generic;

namespace SolvaRel.Main
{
    /// <summary>
    /// Supplies the service objects registered at startup.
    /// Stores services, service instances or service creator callback functions.
    /// This object is immutable and should remain untouched by the framework.
    /// </summary>
    /// <remarks>
    /// Each initialize method should return a new <see cref="IConfiguration"/> object,
    /// containing an ordered list of services used during service resolution in a <see cref="IContext"/> object.
    /// The prepared Configuration lists can be override by the <see cref="ConfigurationExtensions"/> methods.
    /// </remarks>
    internal partial interface IConfiguration
    {
        /// <summary>
        /// The list of services provided in this object, including service types, service instances and service callback functions.
        /// Order of each service object is significant. Earlier items in this list take precedence over the later ones.
        /// Objects are untyped here; IContext looks them up by type.
        /// </summary>
        IEnumerable<object> Services { get; }
    }
}

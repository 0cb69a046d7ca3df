/*
 * Resolves services by type: GetService yields one instance and GetServices yields an enumerable
 * of them.
 */
using System.Collections.Generic;

namespace SolvaRel.Main
{
    internal interface IContext
    {
        T GetService<T>() where T : class;
        IEnumerable<T> GetServices<T>() where T : class;
    }
}

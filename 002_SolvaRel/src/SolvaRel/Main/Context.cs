using System;
using System.Collections.Generic;

namespace SolvaRel.Main
{
    /// <summary>
    /// Holds the service list and resolves lazily. A creator runs on first lookup and its slot is
    /// then replaced by the result.
    /// </summary>
    sealed class Context : IContext
    {
        readonly List<object> _services = new List<object>();

        internal Context(IEnumerable<object> services)
        {
            _services.AddRange(services);
        }

        /// <summary>
        /// Provides a singleton instance of this context.
        /// </summary>
        /// <remarks>
        /// This represents the root context in this project.
        /// Normally, interaction with services should always be via a <see cref="IContext"/> instance rather than statically.
        /// There may be some cases where a single context instance should be shared instead of creating multiple instances.
        /// This is acceptable in a mobile app environment since the service statuses are pretty basic and does not
        /// require complex invalidation rules like in a web server environment.
        /// </remarks>
        public static IContext Instance { get; internal set; } = Context.New();

        /// <summary>
        /// (Advanced use only) Uses the given configuration to create a new Context instance, or the Context.Default configuration.
        /// </summary>
        /// <param name="configuration">The configuration to initialize context with.</param>
        public static IContext New(IConfiguration configuration = null)
        {
            configuration = configuration ?? Configuration.Default;
            return new Context(configuration.Services);
        }

        /// <summary>
        /// (Advanced use only and only in a test case) Uses the given service instance to create a new Context instance.
        /// </summary>
        /// <remarks>
        /// This method is useful to inject mock objects in unit testing.
        /// </remarks>
        /// <typeparam name="TService">The service type to provide.</typeparam>
        /// <param name="instance">The service instance.</param>
        public static IContext NewFrom<TService>(TService instance)
        {
            // The default configuration with every TService registration replaced by the given
            // instance.
            IConfiguration processServices = Configuration.Default.WithOnly(instance);
            return new Context(processServices.Services);
        }

        //------------------
        // IContext implementation
        //------------------

        public T GetService<T>() where T : class
        {
            // The first match in list order wins. Returns null when nothing matches.
            int count = _services.Count;
            for (int i = 0; i < count; i++)
            {
                var service = _services[i];
                var instance = service as T;
                if (instance == null)
                {
                    if (service is Func<IContext, T> creator)
                    {
                        instance = creator(this);
                        // Replaces the creator with its result so later calls reuse the same
                        // instance. A null result is cached too, and that slot then never matches
                        // again.
                        _services[i] = instance; // cache it
                    }
                    else
                        continue;
                }
                return instance;
            }
            return default(T); // did not find the item
        }

        /// <summary>
        /// Runs lazily as an iterator: creators are invoked, and their slots replaced, only as the
        /// caller enumerates.
        /// </summary>
        public System.Collections.Generic.IEnumerable<T> GetServices<T>() where T : class
        {
            int count = _services.Count;
            for (int i = 0; i < count; i++)
            {
                var service = _services[i];
                var instance = service as T;
                if (instance == null)
                    if (service is Func<IContext, T> creator)
                    {
                        instance = creator(this);
                        _services[i] = instance; // cache it
                    }
                    else
                        continue;

                yield return instance;
            }
        }
    }
}

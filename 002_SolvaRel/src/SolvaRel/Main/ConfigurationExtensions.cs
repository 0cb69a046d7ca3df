using System;
using System.Collections.Generic;
using System.Linq;
using SolvaRel.Common;

namespace SolvaRel.Main
{
    /// <summary>
    /// Every method here returns a new configuration and leaves the original unchanged.
    /// </summary>
    internal static class ConfigurationExtensions
    {
        /// <summary>
        /// Includes the specified service object in this configuration object and returns the new configuration.
        /// </summary>
        /// <param name="configuration">The configuration object.</param>
        /// <param name="service">The service object to include.</param>
        /// <returns>A configuration object with the specified service object included in it.</returns>
        /// <remarks>
        /// This is a convenience method for the general single service inclusion <seealso cref="With(IConfiguration, IEnumerable{object})"/>.
        /// When multiple services are to be included, either multiple <c>With</c> can be chained together or <see cref="With(IConfiguration, IEnumerable{object})"/> can be used.
        /// </remarks>
        /// <exception cref="ArgumentNullException">If any of the arguments were <c>null</c>.</exception>
        public static IConfiguration With(this IConfiguration configuration, object service)
        {
            configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            service = service ?? throw new ArgumentNullException(nameof(service));

            // ObjectExtensions.Concat yields the service first, so, as with the IEnumerable
            // overload, it comes before the existing services and takes priority.
            return new Configuration(configuration.Services.Concat(service));
        }

        /// <summary>
        /// Includes the specified service object in the configuration object and all other inclusions are excluded.
        /// </summary>
        /// <remarks>
        /// This is useful in unit testing to configure some minimal set of services. 
        /// </remarks>
        /// <typeparam name="TService">The type of service this configuration is associated to.</typeparam>
        /// <param name="configuration">The configuration object.</param>
        /// <param name="service">The service object to start inclusions from.</param>
        /// <returns>A new configuration with the specified service object included.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="configuration"/> is null.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="service"/> is null.</exception>
        public static IConfiguration WithOnly<TService>(this IConfiguration configuration, TService service)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            // Removes both instances and creators registered as TService, so the new service is
            // the only match. Any other service types are kept.
            return Without<TService>(configuration).With(service);
        }

        /// <summary>
        /// Includes the specified service creator in the configuration object and all other inclusions are excluded.
        /// </summary>
        /// <remarks>
        /// This is useful in unit testing to configure some minimal set of services. 
        /// </remarks>
        /// <typeparam name="TService">The type of service this configuration is associated to.</typeparam>
        /// <param name="configuration">The configuration object.</param>
        /// <param name="creator">The service creator to start inclusions from.</param>
        /// <returns>A new configuration with the specified callback service creator included.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="configuration"/> is null.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="creator"/> is null.</exception>
        public static IConfiguration WithOnly<TService>(this IConfiguration configuration, Func<IContext, TService> creator)
        {
            creator = creator ?? throw new ArgumentNullException(nameof(creator));
            // The generic With is required here; passing the creator as a plain object would hit
            // the single-object overload.
            return Without<TService>(configuration).With<TService>(creator);
        }

        /// <summary>
        /// Excludes the specified service object from this configuration object and returns the new configuration set.
        /// </summary>
        /// <remarks>
        /// This is useful to override the prepared configuration services.
        /// </remarks>
        /// <param name="configuration">The configuration object.</param>
        /// <param name="service">The service object to exclude.</param>
        /// <returns>A configuration object with the specified service object excluded from it.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="configuration"/> is null.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="service"/> is null.</exception>
        public static IConfiguration Without(this IConfiguration configuration, object service)
        {
            configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            service = service ?? throw new ArgumentNullException(nameof(service));

            // Except also drops duplicate entries from the list, and it compares items by their
            // default equality.
            return new Configuration(configuration.Services.Except(service));
        }

        /// <summary>
        /// Includes zero or more service objects in this configuration object and returns the new configuration.
        /// </summary>
        /// <remarks>
        /// The service objects are placed before the configuration's existing services so they take priority during resolution.
        /// </remarks>
        /// <param name="configuration">The configuration object.</param>
        /// <param name="services">The service objects to be included.</param>
        /// <returns>A configuration object with the service objects included.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="configuration"/> is null.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="services"/> is null.</exception>
        public static IConfiguration With(this IConfiguration configuration, IEnumerable<object> services)
        {
            configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            services = services ?? throw new ArgumentNullException(nameof(services));

            // The new services come first, so Context.GetService returns them ahead of any
            // existing registration of the same type.
            return new Configuration(services.Concat(configuration.Services));
        }

        /// <summary>
        /// Excludes zero or more service objects from this configuration object and returns the new configuration.
        /// </summary>
        /// <remarks>
        /// This is useful to override the prepared configuration services list before creating a new <see cref="IContext"/>.
        /// </remarks>
        /// <param name="configuration">The configuration object.</param>
        /// <param name="services">The service objects to be excluded.</param>
        /// <returns>A configuration object with the service objects excluded from it.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="configuration"/> is null.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="services"/> is null.</exception>
        public static IConfiguration Without(this IConfiguration configuration, IEnumerable<object> services)
        {
            configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            services = services ?? throw new ArgumentNullException(nameof(services));

            return new Configuration(configuration.Services.Except(services));
        }

        /// <summary>
        /// Includes the specified service callback creator in this configuration object and returns the new configuration.
        /// </summary>
        /// <typeparam name="TService">The type of service this configuration is associated to.</typeparam>
        /// <param name="configuration">The configuration object.</param>
        /// <param name="creator">The service callback creator to include.</param>
        /// <returns>A configuration object with the specified callback included in it.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="configuration"/> is null.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="creator"/> is null.</exception>
        public static IConfiguration With<TService>(this IConfiguration configuration, Func<IContext, TService> creator)
        {
            creator = creator ?? throw new ArgumentNullException(nameof(creator));
            return configuration.With((object)creator);
        }

        /// <summary>
        /// Excludes all service instance and callback creators previously registered as the given service type.
        /// </summary>
        /// <typeparam name="TService">The type of service object to exclude.</typeparam>
        /// <param name="configuration">The configuration object.</param>
        /// <returns>A configuration object with the service type excluded from it.</returns>
        public static IConfiguration Without<TService>(this IConfiguration configuration)
        {
            configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            // Casting to object gives both sequences the element type that
            // Without(IEnumerable<object>) expects.
            var directServices = configuration.Services.OfType<TService>().Cast<object>(); // use Cast<object>() so the types are the same
            // Creators match only when registered as exactly Func<IContext, TService>. A creator
            // typed with the concrete class is not removed by this call.
            var creatorServices = configuration.Services.OfType<Func<IContext, TService>>();
            //注：由于测试用的时候可能是直接使用实例Object的。
            return configuration.Without(directServices).Without(creatorServices);
        }

        /// <summary>
        /// Determines whether the specified service type is already included in this configuration.
        /// </summary>
        /// <remarks>
        /// This is useful to avoid registering the same service twice.
        /// </remarks>
        /// <typeparam name="TService">The type of service object to look for.</typeparam>
        /// <param name="configuration">The configuration object.</param>
        /// <returns><c>true</c> if any service instance or callback creator configured of this type; otherwise, <c>false</c>.</returns>
        public static bool Has<TService>(this IConfiguration configuration)
        {
            configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            // Returns true for either a ready instance or a creator, and never runs the creator.
            return configuration.Services.OfType<TService>().Any() || configuration.Services.OfType<Func<IContext, TService>>().Any();
        }
    }
}

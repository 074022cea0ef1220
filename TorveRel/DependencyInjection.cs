using Microsoft.Extensions.DependencyInjection;
using TorveRel.Cards;

namespace TorveRel
{
    ///<summary>Provides extension methods for IServiceCollection to register services related to the TorveRel.</summary>
    public static class DependencyInjection
    {
        /// <summary>
        /// Register special services in the IServiceCollection.
        /// </summary>
        /// <param name="services">The collection of services to which the TorveRel services will be added.</param>
        /// <returns>The IServiceCollection with the registered services.</returns>
        public static IServiceCollection AddTorveRel(this IServiceCollection services)
        {
            // Both are singletons because Reader.Create throws on a second instance; the reader is
            // built through its factory since its constructor is private.
            return services.AddSingleton<CardDetector>()
                           .AddSingleton(provider => Reader.Create(provider));
        }
    }
}

/*
 * Registers the resolver as a singleton appended to the IDataLightingResolver collection, so it is
 * resolved alongside any other registered lighting resolvers.
 */
using Common.LightingLib;
using SimpleInjector;
using SimpleInjector.Packaging;

namespace Resolver.Storage.LightingPhilipsHue
{
    using SimpleInjector.Advanced;

    public class LightingPhilipsHueDataResolverPackage : IPackage
    {
        public void RegisterServices(Container container)
        {
            container.AppendToCollection(typeof(IDataLightingResolver), Lifestyle.Singleton.CreateRegistration<LightingPhilipsHueDataResolver>(container));
        }
    }
}

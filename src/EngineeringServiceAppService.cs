/*
 * Base class for this service's application services, which points their localization at the
 * service's resource and their object mapping at this module's mapper.
 */
using Sylavex.EngineeringService.Localization;
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService
{
    public abstract class EngineeringServiceAppService : ApplicationService
    {
        protected EngineeringServiceAppService()
        {
            LocalizationResource = typeof(EngineeringServiceResource);
            ObjectMapperContext = typeof(EngineeringServiceApplicationModule);
        }
    }
}

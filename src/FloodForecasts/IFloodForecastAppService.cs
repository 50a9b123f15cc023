/*
 * Flood forecast application-service contract; it adds no operations to IApplicationService.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.FloodForecasts
{
    public interface IFloodForecastAppService : IApplicationService
    {
    }
}

/*
 * Flood routing application-service contract; it adds no operations to IApplicationService.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.FloodRountings
{
    public interface IFloodRountingAppService : IApplicationService
    {
    }
}

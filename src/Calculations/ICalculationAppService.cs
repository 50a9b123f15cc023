/*
 * Application-service contract for calculations that adds no members to IApplicationService.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.Calculations
{
    public interface ICalculationAppService : IApplicationService
    {
    }
}

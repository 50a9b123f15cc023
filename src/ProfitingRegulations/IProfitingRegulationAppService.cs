/*
 * ABP application service contract for annual regulation; it declares no members.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.ProfitingRegulations
{
    public interface IProfitingRegulationAppService : IApplicationService
    {
    }
}

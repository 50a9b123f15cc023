/*
 * ABP application service contract for sluice hydraulics; it declares no members.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.SluiceHydraulics
{
    public interface ISluiceHydraulicAppService : IApplicationService
    {
    }
}

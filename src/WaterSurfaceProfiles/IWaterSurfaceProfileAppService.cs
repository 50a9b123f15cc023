/*
 * ABP application service contract for water surface profiles, with no members of its own.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles
{
    public interface IWaterSurfaceProfileAppService : IApplicationService
    {
    }
}

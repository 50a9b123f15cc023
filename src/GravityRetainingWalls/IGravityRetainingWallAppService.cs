/*
 * ABP application service contract for gravity retaining walls; it declares no members.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.GravityRetainingWalls
{
    public interface IGravityRetainingWallAppService : IApplicationService
    {
    }
}

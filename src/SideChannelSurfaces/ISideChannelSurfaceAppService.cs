/*
 * ABP application service contract for side channel surfaces; it declares no members.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.SideChannelSurfaces
{
    public interface ISideChannelSurfaceAppService : IApplicationService
    {
    }
}

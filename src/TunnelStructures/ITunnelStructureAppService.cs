/*
 * ABP application service contract for tunnel structures, with no members of its own.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.TunnelStructures
{
    public interface ITunnelStructureAppService : IApplicationService
    {
    }
}

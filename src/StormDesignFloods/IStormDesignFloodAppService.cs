/*
 * ABP application service contract for storm design floods, with no members of its own.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.StormDesignFloods
{
    public interface IStormDesignFloodAppService : IApplicationService
    {
    }
}

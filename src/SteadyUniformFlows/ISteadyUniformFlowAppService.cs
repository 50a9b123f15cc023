/*
 * ABP application service contract for steady uniform flows, with no members of its own.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.SteadyUniformFlows
{
    public interface ISteadyUniformFlowAppService : IApplicationService
    {
    }
}

/*
 * ABP application service contract for projects; it declares no members.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.Projects
{
    public interface IProjectAppService : IApplicationService
    {
    }
}

/*
 * ABP application service contract for pipe structural designs; it declares no members.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.PipeStructuralDesigns
{
    public interface IPipeStructuralDesignAppService : IApplicationService
    {
    }
}

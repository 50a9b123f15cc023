/*
 * ABP application service contract for exposed penstocks; it declares no members.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.PenstockDesigns
{
    public interface IExposedPenstockAppService : IApplicationService
    {
    }
}

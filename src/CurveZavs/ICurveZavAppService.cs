/*
 * Application-service contract for level–storage curves, declaring no members of its own.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.CurveZavs
{
    public interface ICurveZavAppService : IApplicationService
    {
    }
}

/*
 * Application-service contract for dam crest cases, with no members of its own.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.EarthRockDamCrestElevations
{
    public interface IEarthRockDamCrestElevationAppService : IApplicationService
    {
    }
}

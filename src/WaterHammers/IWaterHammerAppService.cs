/*
 * ABP application service contract for water hammers, with no members of its own.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.WaterHammers
{
    public interface IWaterHammerAppService : IApplicationService
    {
    }
}

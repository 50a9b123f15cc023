/*
 * Application-service contract for discharge capacity schemes, with no members of its own.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.DischargeCapacitys
{
    public interface IDischargeCapacityAppService : IApplicationService
    {
    }
}

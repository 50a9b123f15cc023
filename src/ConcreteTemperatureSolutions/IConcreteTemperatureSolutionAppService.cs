/*
 * Application-service contract for concrete temperature cases, with no members of its own.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.ConcreteTemperatureSolutions
{
    public interface IConcreteTemperatureSolutionAppService : IApplicationService
    {
    }
}

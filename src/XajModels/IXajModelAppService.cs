/*
 * Application service contract for the XAJ model. It declares no members beyond
 * IApplicationService.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.XajModels
{
    public interface IXajModelAppService : IApplicationService
    {
    }
}

/*
 * ABP application service contract for sluice seepage; it declares no members.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.SluiceSeepages
{
    public interface ISluiceSeepageAppService : IApplicationService
    {
    }
}

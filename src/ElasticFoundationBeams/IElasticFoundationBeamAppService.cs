/*
 * Empty application-service contract for elastic foundation beams; it declares no operations.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.EngineeringService.ElasticFoundationBeams
{
    public interface IElasticFoundationBeamAppService : IApplicationService
    {
    }
}

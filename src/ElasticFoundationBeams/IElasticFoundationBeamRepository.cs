/*
 * Repository contract for ElasticFoundationBeam keyed by Guid, adding nothing to ABP's
 * IRepository.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.ElasticFoundationBeams
{
    public interface IElasticFoundationBeamRepository : IRepository<ElasticFoundationBeam, Guid>
    {
    }
}

/*
 * Implements IElasticFoundationBeamRepository with ABP's generic EF Core repository over
 * EngineeringServiceDbContext, so every operation is inherited from it.
 */
using System;
using Sylavex.EngineeringService.ElasticFoundationBeams;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreElasticFoundationBeamRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, ElasticFoundationBeam, Guid>(dbContext), IElasticFoundationBeamRepository
    {
    }
}

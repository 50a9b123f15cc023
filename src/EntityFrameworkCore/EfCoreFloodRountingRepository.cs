/*
 * Implements IFloodRountingRepository through ABP's generic EF Core repository on
 * EngineeringServiceDbContext; every operation is inherited.
 */
using System;
using Sylavex.EngineeringService.FloodRountings;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreFloodRountingRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, FloodRounting, Guid>(dbContext), IFloodRountingRepository
    {
    }
}

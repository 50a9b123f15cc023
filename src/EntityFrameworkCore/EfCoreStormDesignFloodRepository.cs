/*
 * Serves IStormDesignFloodRepository from ABP's generic EF Core repository over
 * EngineeringServiceDbContext, declaring nothing of its own.
 */
using System;
using Sylavex.EngineeringService.StormDesignFloods;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreStormDesignFloodRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, StormDesignFlood, Guid>(dbContext), IStormDesignFloodRepository
    {
    }
}

/*
 * Serves IDesignStormResultRepository from ABP's generic EF Core repository over
 * EngineeringServiceDbContext; all reads and writes come from the base class.
 */
using System;
using Sylavex.EngineeringService.StormDesignFloods;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreDesignStormResultRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, DesignStormResult, Guid>(dbContext), IDesignStormResultRepository
    {
    }
}

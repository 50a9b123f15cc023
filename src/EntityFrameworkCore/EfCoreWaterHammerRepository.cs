/*
 * Backs IWaterHammerRepository with ABP's generic EF Core repository over
 * EngineeringServiceDbContext, adding no queries of its own.
 */
using System;
using Sylavex.EngineeringService.WaterHammers;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreWaterHammerRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, WaterHammer, Guid>(dbContext), IWaterHammerRepository
    {
    }
}

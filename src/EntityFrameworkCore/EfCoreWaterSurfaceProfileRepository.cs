/*
 * Implements IWaterSurfaceProfileRepository through ABP's generic EF Core repository on
 * EngineeringServiceDbContext; every read and write is inherited.
 */
using System;
using Sylavex.EngineeringService.WaterSurfaceProfiles;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreWaterSurfaceProfileRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, WaterSurfaceProfile, Guid>(dbContext), IWaterSurfaceProfileRepository
    {
    }
}

/*
 * Backs IEarthRockDamCrestElevationRepository with ABP's generic EF Core repository on
 * EngineeringServiceDbContext; it declares nothing beyond the base class.
 */
using System;
using Sylavex.EngineeringService.EarthRockDamCrestElevations;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreEarthRockDamCrestElevationRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, EarthRockDamCrestElevation, Guid>(dbContext), IEarthRockDamCrestElevationRepository
    {
    }
}

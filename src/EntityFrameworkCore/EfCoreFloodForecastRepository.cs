/*
 * Backs IFloodForecastRepository with ABP's generic EF Core repository over
 * EngineeringServiceDbContext, adding no queries of its own.
 */
using System;
using Sylavex.EngineeringService.FloodForecasts;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreFloodForecastRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, FloodForecast, Guid>(dbContext), IFloodForecastRepository
    {
    }
}

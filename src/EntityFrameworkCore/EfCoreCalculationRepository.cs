/*
 * Implements ICalculationRepository with ABP's generic EF Core repository over
 * EngineeringServiceDbContext, adding no queries of its own.
 */
using System;
using Sylavex.EngineeringService.Calculations;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreCalculationRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, Calculation, Guid>(dbContext), ICalculationRepository
    {
    }
}

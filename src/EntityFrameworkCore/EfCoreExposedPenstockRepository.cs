/*
 * Implements IExposedPenstockRepository through ABP's generic EF Core repository on
 * EngineeringServiceDbContext, with no extra members.
 */
using System;
using Sylavex.EngineeringService.PenstockDesigns;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreExposedPenstockRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, ExposedPenstock, Guid>(dbContext), IExposedPenstockRepository
    {
    }
}

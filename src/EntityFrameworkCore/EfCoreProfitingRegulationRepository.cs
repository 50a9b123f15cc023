/*
 * Backs IProfitingRegulationRepository with ABP's generic EF Core repository over
 * EngineeringServiceDbContext; it declares nothing beyond the base class.
 */
using System;
using Sylavex.EngineeringService.ProfitingRegulations;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreProfitingRegulationRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, ProfitingRegulation, Guid>(dbContext), IProfitingRegulationRepository
    {
    }
}

/*
 * Backs IConcreteTemperatureSolutionRepository with ABP's generic EF Core repository on
 * EngineeringServiceDbContext; every operation comes from the base class.
 */
using System;
using Sylavex.EngineeringService.ConcreteTemperatureSolutions;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreConcreteTemperatureSolutionRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, ConcreteTemperatureSolution, Guid>(dbContext), IConcreteTemperatureSolutionRepository
    {
    }
}

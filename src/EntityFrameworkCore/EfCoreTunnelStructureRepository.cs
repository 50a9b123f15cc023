/*
 * Implements ITunnelStructureRepository with ABP's generic EF Core repository on
 * EngineeringServiceDbContext; all operations come from the base class.
 */
using System;
using Sylavex.EngineeringService.TunnelStructures;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreTunnelStructureRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, TunnelStructure, Guid>(dbContext), ITunnelStructureRepository
    {
    }
}

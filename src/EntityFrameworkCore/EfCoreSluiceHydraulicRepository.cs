/*
 * Implements ISluiceHydraulicRepository with ABP's generic EF Core repository on
 * EngineeringServiceDbContext, with no members of its own.
 */
using System;
using Sylavex.EngineeringService.SluiceHydraulics;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreSluiceHydraulicRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, SluiceHydraulic, Guid>(dbContext), ISluiceHydraulicRepository
    {
    }
}

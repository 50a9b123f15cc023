/*
 * Implements ICurveZavRepository through ABP's generic EF Core repository on
 * EngineeringServiceDbContext, with no members of its own.
 */
using System;
using Sylavex.EngineeringService.CurveZavs;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreCurveZavRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, CurveZav, Guid>(dbContext), ICurveZavRepository
    {
    }
}

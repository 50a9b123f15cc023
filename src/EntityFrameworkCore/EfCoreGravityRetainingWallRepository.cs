/*
 * Serves IGravityRetainingWallRepository from ABP's generic EF Core repository over
 * EngineeringServiceDbContext, declaring no queries or members of its own.
 */
using System;
using Sylavex.EngineeringService.GravityRetainingWalls;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreGravityRetainingWallRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, GravityRetainingWall, Guid>(dbContext), IGravityRetainingWallRepository
    {
    }
}

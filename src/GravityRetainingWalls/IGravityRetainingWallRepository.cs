/*
 * Repository for GravityRetainingWall entities keyed by Guid, offering only ABP's generic
 * operations.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.GravityRetainingWalls
{
    public interface IGravityRetainingWallRepository : IRepository<GravityRetainingWall, Guid>
    {
    }
}

/*
 * Repository for WaterSurfaceProfile aggregates keyed by Guid, with generic operations only.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles
{
    public interface IWaterSurfaceProfileRepository : IRepository<WaterSurfaceProfile, Guid>
    {
    }
}

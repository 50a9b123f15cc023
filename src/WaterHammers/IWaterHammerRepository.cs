/*
 * Repository for WaterHammer aggregates keyed by Guid, with generic operations only.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.WaterHammers
{
    public interface IWaterHammerRepository : IRepository<WaterHammer, Guid>
    {
    }
}

/*
 * Repository for DesignStormResult aggregates keyed by Guid, with generic operations only.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.StormDesignFloods
{
    public interface IDesignStormResultRepository : IRepository<DesignStormResult, Guid>
    {
    }
}

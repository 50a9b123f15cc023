/*
 * Repository for StormDesignFlood aggregates keyed by Guid, with generic operations only.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.StormDesignFloods
{
    public interface IStormDesignFloodRepository : IRepository<StormDesignFlood, Guid>
    {
    }
}

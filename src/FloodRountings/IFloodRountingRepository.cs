/*
 * Repository contract for FloodRounting aggregates keyed by Guid, adding no queries.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.FloodRountings
{
    public interface IFloodRountingRepository : IRepository<FloodRounting, Guid>
    {
    }
}

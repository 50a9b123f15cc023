/*
 * Repository for TunnelStructure aggregates keyed by Guid, with generic operations only.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.TunnelStructures
{
    public interface ITunnelStructureRepository : IRepository<TunnelStructure, Guid>
    {
    }
}

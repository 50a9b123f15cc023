/*
 * Repository for SteadyUniformFlow aggregates keyed by Guid, with only the generic ABP operations.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.SteadyUniformFlows
{
    public interface ISteadyUniformFlowRepository : IRepository<SteadyUniformFlow, Guid>
    {
    }
}

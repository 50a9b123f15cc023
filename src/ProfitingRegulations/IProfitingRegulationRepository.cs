/*
 * Repository for ProfitingRegulation entities keyed by Guid, offering only ABP's generic
 * operations.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.ProfitingRegulations
{
    public interface IProfitingRegulationRepository : IRepository<ProfitingRegulation, Guid>
    {
    }
}

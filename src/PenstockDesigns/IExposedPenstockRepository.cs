/*
 * Repository for ExposedPenstock entities keyed by Guid, offering only ABP's generic operations.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.PenstockDesigns
{
    public interface IExposedPenstockRepository : IRepository<ExposedPenstock, Guid>
    {
    }
}

/*
 * Repository contract for XajModel keyed by Guid. It adds nothing to the generic IRepository.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.XajModels
{
    public interface IXajModelRepository : IRepository<XajModel, Guid>
    {
    }
}

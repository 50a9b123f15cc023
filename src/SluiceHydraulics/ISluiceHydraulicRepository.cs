/*
 * Repository for SluiceHydraulic entities keyed by Guid, offering only ABP's generic operations.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.SluiceHydraulics
{
    public interface ISluiceHydraulicRepository : IRepository<SluiceHydraulic, Guid>
    {
    }
}

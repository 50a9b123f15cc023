/*
 * Repository for SluiceSeepage entities keyed by Guid, offering only ABP's generic operations.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.SluiceSeepages
{
    public interface ISluiceSeepageRepository : IRepository<SluiceSeepage, Guid>
    {
    }
}

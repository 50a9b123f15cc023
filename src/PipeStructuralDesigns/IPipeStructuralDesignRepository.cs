/*
 * Repository for PipeStructuralDesign entities keyed by Guid, offering only ABP's generic
 * operations.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.PipeStructuralDesigns
{
    public interface IPipeStructuralDesignRepository : IRepository<PipeStructuralDesign, Guid>
    {
    }
}

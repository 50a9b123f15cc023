/*
 * Repository for SideChannelSurface entities keyed by Guid, offering only ABP's generic
 * operations.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.SideChannelSurfaces
{
    public interface ISideChannelSurfaceRepository : IRepository<SideChannelSurface, Guid>
    {
    }
}

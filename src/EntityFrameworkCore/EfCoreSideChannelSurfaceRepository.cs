/*
 * Serves ISideChannelSurfaceRepository from ABP's generic EF Core repository over
 * EngineeringServiceDbContext; all reads and writes come from the base class.
 */
using System;
using Sylavex.EngineeringService.SideChannelSurfaces;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreSideChannelSurfaceRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, SideChannelSurface, Guid>(dbContext), ISideChannelSurfaceRepository
    {
    }
}

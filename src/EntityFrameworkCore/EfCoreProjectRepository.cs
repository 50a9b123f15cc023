/*
 * Implements IProjectRepository through ABP's generic EF Core repository on
 * EngineeringServiceDbContext, adding no queries of its own.
 */
using System;
using Sylavex.EngineeringService.Projects;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreProjectRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, Project, Guid>(dbContext), IProjectRepository
    {
    }
}

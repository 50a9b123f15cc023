/*
 * Repository for Project entities keyed by Guid, offering only ABP's generic operations.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.Projects
{
    public interface IProjectRepository : IRepository<Project, Guid>
    {
    }
}

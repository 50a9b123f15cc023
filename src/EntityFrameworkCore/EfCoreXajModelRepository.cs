/*
 * Serves IXajModelRepository from ABP's generic EF Core repository over
 * EngineeringServiceDbContext, with no members of its own.
 */
using System;
using Sylavex.EngineeringService.XajModels;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreXajModelRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, XajModel, Guid>(dbContext), IXajModelRepository
    {
    }
}

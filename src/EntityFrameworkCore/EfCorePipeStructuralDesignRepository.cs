/*
 * Implements IPipeStructuralDesignRepository with ABP's generic EF Core repository on
 * EngineeringServiceDbContext; all operations come from the base class.
 */
using System;
using Sylavex.EngineeringService.PipeStructuralDesigns;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCorePipeStructuralDesignRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, PipeStructuralDesign, Guid>(dbContext), IPipeStructuralDesignRepository
    {
    }
}

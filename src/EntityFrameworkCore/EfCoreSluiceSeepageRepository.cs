/*
 * Backs ISluiceSeepageRepository with ABP's generic EF Core repository over
 * EngineeringServiceDbContext; every operation is inherited from it.
 */
using System;
using Sylavex.EngineeringService.SluiceSeepages;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreSluiceSeepageRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, SluiceSeepage, Guid>(dbContext), ISluiceSeepageRepository
    {
    }
}

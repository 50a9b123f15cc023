/*
 * Implements IDischargeCapacityRepository through ABP's generic EF Core repository on
 * EngineeringServiceDbContext, adding no custom queries or members.
 */
using System;
using Sylavex.EngineeringService.DischargeCapacitys;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreDischargeCapacityRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, DischargeCapacity, Guid>(dbContext), IDischargeCapacityRepository
    {
    }
}

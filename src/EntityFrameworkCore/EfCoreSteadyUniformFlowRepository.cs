/*
 * Implements ISteadyUniformFlowRepository through ABP's generic EF Core repository on
 * EngineeringServiceDbContext, adding no custom queries or members.
 */
using System;
using Sylavex.EngineeringService.SteadyUniformFlows;
using Volo.Abp.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    public class EfCoreSteadyUniformFlowRepository(EngineeringServiceDbContext dbContext)
        : EfCoreRepository<EngineeringServiceDbContext, SteadyUniformFlow, Guid>(dbContext), ISteadyUniformFlowRepository
    {
    }
}

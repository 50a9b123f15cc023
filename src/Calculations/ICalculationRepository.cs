/*
 * Repository contract for Calculation keyed by Guid, adding nothing to the generic one.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.Calculations
{
    public interface ICalculationRepository : IRepository<Calculation, Guid>
    {
    }
}

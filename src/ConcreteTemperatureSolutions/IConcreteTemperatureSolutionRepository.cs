/*
 * Repository contract for ConcreteTemperatureSolution keyed by Guid, adding nothing to the generic
 * one.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.ConcreteTemperatureSolutions
{
    public interface IConcreteTemperatureSolutionRepository : IRepository<ConcreteTemperatureSolution, Guid>
    {
    }
}

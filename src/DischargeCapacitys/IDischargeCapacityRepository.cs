/*
 * Repository contract for DischargeCapacity keyed by Guid, adding nothing to the generic one.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.DischargeCapacitys
{
    public interface IDischargeCapacityRepository : IRepository<DischargeCapacity, Guid>
    {
    }
}

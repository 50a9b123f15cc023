/*
 * Repository contract for EarthRockDamCrestElevation keyed by Guid, adding nothing to the generic
 * one.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.EarthRockDamCrestElevations
{
    public interface IEarthRockDamCrestElevationRepository : IRepository<EarthRockDamCrestElevation, Guid>
    {
    }
}

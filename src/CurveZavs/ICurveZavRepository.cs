/*
 * Repository contract for CurveZav rows keyed by Guid, with no added members.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.CurveZavs
{
    public interface ICurveZavRepository : IRepository<CurveZav, Guid>
    {
    }
}

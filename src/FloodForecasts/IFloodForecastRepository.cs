/*
 * Repository contract for FloodForecast aggregates keyed by Guid, with no extra queries.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.FloodForecasts
{
    public interface IFloodForecastRepository : IRepository<FloodForecast, Guid>
    {
    }
}

/*
 * Create/update shape for routing peaks: maximum inflow, outflow, level and storage, and the time
 * the level peaked.
 */
using System;

namespace Sylavex.EngineeringService.FloodRountings.Dtos;

public class CreateUpdateFloodRountingResultDto
{
    public double MaxInflow { get; set; }
    public double MaxOutflow { get; set; }
    public double MaxWaterLevel { get; set; }
    public double MaxStorage { get; set; }
    public DateTime TimeMaxWaterLevel { get; set; }
}

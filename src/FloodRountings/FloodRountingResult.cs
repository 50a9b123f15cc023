/*
 * Peaks that FRSub takes from the routed process, with the time at which the water level tops out.
 */
using System;

namespace Sylavex.EngineeringService.FloodRountings;

public class FloodRountingResult
{
    public double MaxInflow { get; set; }
    public double MaxOutflow { get; set; }
    public double MaxWaterLevel { get; set; }
    public double MaxStorage { get; set; }
    public DateTime TimeMaxWaterLevel { get; set; }
}

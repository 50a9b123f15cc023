/*
 * Row that FloodRounting.InflowSub produces: time, recovered inflow, outflow, water level and
 * interpolated storage.
 */
using System;

namespace Sylavex.EngineeringService.FloodRountings;

public class FloodRountingDataArray
{
    public DateTime Rksj { get; set; }
    public double Inflow { get; set; }
    public double Outflow { get; set; }
    public double WaterLevel { get; set; }
    public double Storage { get; set; }
}

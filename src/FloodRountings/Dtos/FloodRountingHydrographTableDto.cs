/*
 * Table-view hydrograph row holding just a time and its inflow.
 */
using System;

namespace Sylavex.EngineeringService.FloodRountings.Dtos;

public class FloodRountingHydrographTableDto
{
    public DateTime Rksj { get; set; }
    public double Inflow { get; set; }
}

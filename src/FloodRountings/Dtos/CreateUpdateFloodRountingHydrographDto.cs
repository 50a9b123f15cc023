/*
 * One inflow hydrograph row for create/update, optionally tied to a calculation.
 */
using System;

namespace Sylavex.EngineeringService.FloodRountings.Dtos;

public class CreateUpdateFloodRountingHydrographDto
{
    public Guid? CalculationID { get; set; }
    public DateTime Rksj { get; set; }
    public double Inflow { get; set; }
}

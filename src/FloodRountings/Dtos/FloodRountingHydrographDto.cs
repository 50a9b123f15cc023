using System;

namespace Sylavex.EngineeringService.FloodRountings.Dtos;

public class FloodRountingHydrographDto
{
    public Guid? CalculationID { get; set; }
    public DateTime Rksj { get; set; }
    public double Inflow { get; set; }
}

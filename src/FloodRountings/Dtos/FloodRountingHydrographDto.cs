using System;

namespace Sylavex.EngineeringService.FloodRountings.Dtos;

public class FloodRountingHydrographDto
{
    /// <summary>
    /// Guid.Empty until saved: a scheme's save stores a list whose first row has none yet
    /// </summary>
    public Guid? CalculationID { get; set; } = Guid.Empty;
    public DateTime Rksj { get; set; }
    public double Inflow { get; set; }
}

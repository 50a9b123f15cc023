/*
 * Flood routing create/update input: the start level plus nullable links to a calculation, its
 * curve sets and its hydrograph.
 */
using System;

namespace Sylavex.EngineeringService.FloodRountings.Dtos;

public class CreateUpdateFloodRountingDto
{
    public Guid? CalculationID { get; set; }
    public Guid? CalculationCurveZavID { get; set; }
    public Guid? CalculationCurveZqID { get; set; }
    public Guid? CalculationFloodRountingHydrographID { get; set; }
    public double StartLevel { get; set; }
}

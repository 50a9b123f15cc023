/*
 * Input for an annual regulation run: the normal, dead and starting water levels, plus optional
 * IDs linking the calculation and related records.
 */
using System;

namespace Sylavex.EngineeringService.ProfitingRegulations.Dtos;

public class CreateUpdateProfitingRegulationDto
{
    public Guid? CalculationID { get; set; }
    public Guid? CalculationProfitingRegulationResultID { get; set; }
    public Guid? CalculationCurveZavID { get; set; }
    public double NormalLevel { get; set; }
    public double DeadLevel { get; set; }
    public double StartLevel { get; set; }
}

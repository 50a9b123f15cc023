/*
 * Input for one period row: Sksd, which orders the periods; the period length in days; inflow; and
 * demand.
 */
using System;

namespace Sylavex.EngineeringService.ProfitingRegulations.Dtos;

public class CreateUpdateProfitingRegulationResultDto
{
    public Guid? CalculationID { get; set; }
    public int Sksd { get; set; }
    public int Days { get; set; }
    public double Inflow { get; set; }
    public double Demand { get; set; }
}

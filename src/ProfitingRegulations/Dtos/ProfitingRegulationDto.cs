/*
 * Annual regulation returned to clients. It holds the inputs, the optional Calculation, the
 * summary results (usable storage, total spill, guarantee rate) and two lists. PrrList holds the
 * per-period balance rows. ZavList holds the level–storage points (Z, V) that
 * ProfitingRegulation.PrSub interpolates.
 */
using System;
using System.Collections.Generic;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.CurveZavs.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.ProfitingRegulations.Dtos;

public class ProfitingRegulationDto : EntityDto<Guid>
{
    public CalculationDto Calculation { get; set; }
    public Guid? CalculationID { get; set; }
    public Guid? CalculationProfitingRegulationResultID { get; set; }
    public Guid? CalculationCurveZavID { get; set; }
    public double NormalLevel { get; set; }
    public double DeadLevel { get; set; }
    public double StartLevel { get; set; }
    public double UsableStorage { get; set; }
    public double TotalSpill { get; set; }
    public double GuaranteeRate { get; set; }
    public List<ProfitingRegulationResultDto> PrrList { get; set; }
    public List<CurveZavDto> ZavList { get; set; }
}

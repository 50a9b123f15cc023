/*
 * Read shape of a flood routing: its start level and links, the owning Calculation, and DTO lists
 * for the curves, hydrograph, routed process and storm graph.
 */
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.CurveZavs.Dtos;
using Sylavex.EngineeringService.DischargeCapacitys.Dtos;
using Sylavex.EngineeringService.StormDesignFloods.Dtos;
using System;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.FloodRountings.Dtos;

public class FloodRountingDto : EntityDto<Guid>
{
    public Guid? CalculationID { get; set; }
    public Guid? CalculationCurveZavID { get; set; }
    public Guid? CalculationCurveZqID { get; set; }
    public Guid? CalculationFloodRountingHydrographID { get; set; }
    public CalculationDto Calculation { get; set; }
    public double StartLevel { get; set; }
    public List<CurveZavDto> FrZvList { get; set; }
    public List<CurveZqDto> FrZqList { get; set; }
    public List<FloodRountingHydrographDto> FrHgList { get; set; }
    public List<FloodRountingProcessDto> FrProcessList { get; set; }
    /// <summary>
    /// Like the lists around it, FrResult has no initializer, so it is null until a mapper or
    /// caller fills it with the routing peaks.
    /// </summary>
    public FloodRountingResultDto FrResult { get; set; }
    public List<StormFloodRountingGraphDto> SfrgList { get; set; }
}

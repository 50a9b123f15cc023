/*
 * Read shape of a flood forecast: the same inputs as the create/update DTO, plus the owning
 * Calculation and DTO lists for the Z–V and Z–Q curves and the storm-flood routing graph.
 */
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.CurveZavs.Dtos;
using Sylavex.EngineeringService.DischargeCapacitys.Dtos;
using Sylavex.EngineeringService.StormDesignFloods.Dtos;
using System;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.FloodForecasts.Dtos;

public class FloodForecastDto : EntityDto<Guid>
{
    public Guid? CalculationID { get; set; }
    public Guid? CalculationCurveZavID { get; set; }
    public Guid? CalculationCurveZqID { get; set; }
    /// <summary>
    /// Calculation is an object kept separately from CalculationID; it has no initializer, so it
    /// stays null until something fills it.
    /// </summary>
    public CalculationDto Calculation { get; set; }
    public double F { get; set; }
    public double L { get; set; }
    public double J { get; set; }
    public bool FlagC1Method { get; set; }
    public SzRainfallIntensity.TypeRegion Region { get; set; } = SzRainfallIntensity.TypeRegion.Western;
    public int ReturnPeriod { get; set; }
    public double Duration { get; set; }
    public double TimeStep { get; set; }
    public double PeakRatio { get; set; }
    public double RunoffCoefficient { get; set; }
    public double NashN { get; set; }
    public double NashK { get; set; }
    public double StartLevel { get; set; }
    /// <summary>
    /// None of the three lists has an initializer, so each is null until populated. Region likewise
    /// keeps its Western default unless it is set.
    /// </summary>
    public List<CurveZavDto> FrZvList { get; set; }
    public List<CurveZqDto> FrZqList { get; set; }
    public List<StormFloodRountingGraphDto> SfrgList { get; set; }
}

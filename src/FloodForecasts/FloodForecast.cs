/*
 * Persisted flood forecast aggregate with full auditing. Nullable ids tie it to a calculation and
 * to its Z–V and Z–Q curve sets. The scalar fields hold the storm and routing inputs, and the
 * three lists reuse the curve and graph types that FloodRounting routes.
 */
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.CurveZavs;
using Sylavex.EngineeringService.DischargeCapacitys;
using Sylavex.EngineeringService.StormDesignFloods;
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.FloodForecasts;

/// <summary>
/// 洪水预报: the storm design flood inputs and the reservoir's routing inputs, chained by the app service
/// </summary>
public class FloodForecast : FullAuditedAggregateRoot<Guid>
{
    public Guid? CalculationID { get; set; }
    public Guid? CalculationCurveZavID { get; set; }
    public Guid? CalculationCurveZqID { get; set; }
    public double F { get; set; }
    public double L { get; set; }
    public double J { get; set; }
    public bool FlagC1Method { get; set; }
    /// <summary>
    /// A newly built entity gets Western as its region.
    /// </summary>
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
    /// These lists have no initializer and are null until assigned. FloodRounting's routing reads
    /// the same CurveZav, CurveZq and StormFloodRountingGraph types.
    /// </summary>
    public List<CurveZav> FrZvList { get; set; }
    public List<CurveZq> FrZqList { get; set; }
    public List<StormFloodRountingGraph> SfrgList { get; set; }
}

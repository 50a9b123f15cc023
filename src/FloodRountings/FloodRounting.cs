/*
 * Routes inflow through the reservoir by level pool. FRSub fills FrProcessList and FrResult from
 * the stored hydrograph, ForecastFrSub routes SfrgList in place, and InflowSub recovers inflow
 * from a routed process. All three read FrZvList through Curve, and the two routers also need
 * FrZqList and StartLevel, so these must be set before any of them runs.
 */
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.CurveZavs;
using Sylavex.EngineeringService.DischargeCapacitys;
using Sylavex.EngineeringService.StormDesignFloods;
using System;
using System.Collections.Generic;
using System.Linq;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.FloodRountings;

/// <summary>
/// 调洪演算: level-pool routing of an inflow hydrograph through the reservoir
/// </summary>
public class FloodRounting : FullAuditedAggregateRoot<Guid>
{
    public Guid? CalculationID { get; set; }
    public Guid? CalculationCurveZavID { get; set; }
    public Guid? CalculationCurveZqID { get; set; }
    public Guid? CalculationFloodRountingHydrographID { get; set; }
    /// <summary>起调水位 (m)</summary>
    public double StartLevel { get; set; }
    public List<CurveZav> FrZvList { get; set; }
    public List<CurveZq> FrZqList { get; set; }
    public List<FloodRountingHydrograph> FrHgList { get; set; }
    /// <summary>
    /// FRSub writes FrProcessList and FrResult; InflowSub reads FrProcessList back.
    /// </summary>
    public List<FloodRountingProcess> FrProcessList { get; set; }
    public FloodRountingResult FrResult { get; set; }
    public List<StormFloodRountingGraph> SfrgList { get; set; }

    public void FRSub()
    {
        // Times become seconds after the earliest row. An empty hydrograph gives an empty process
        // list, and Max below then throws InvalidOperationException.
        var hg = FrHgList.OrderBy(x => x.Rksj).ToList();
        var r = Route(hg.Select(x => (x.Rksj - hg[0].Rksj).TotalSeconds).ToArray(), hg.Select(x => x.Inflow).ToArray());
        FrProcessList = hg.Select((x, i) => new FloodRountingProcess
        {
            Rksj = x.Rksj, Inflow = x.Inflow, Outflow = r[i].O, WaterLevel = r[i].Z, Storage = r[i].V
        }).ToList();
        // MaxBy keeps the first row with the highest level, so ties report the earliest time.
        var top = FrProcessList.MaxBy(x => x.WaterLevel);
        FrResult = new FloodRountingResult
        {
            MaxInflow = FrProcessList.Max(x => x.Inflow),
            MaxOutflow = FrProcessList.Max(x => x.Outflow),
            MaxWaterLevel = top.WaterLevel,
            MaxStorage = FrProcessList.Max(x => x.Storage),
            TimeMaxWaterLevel = top.Rksj
        };
    }

    /// <summary>
    /// Routes SfrgList (TimeDouble in h), filling OutflowCal and WaterLevelCal.
    /// </summary>
    public List<StormFloodRountingGraph> ForecastFrSub()
    {
        // Rows are routed in list order without sorting. Route uses only time differences, so
        // TimeDouble may start anywhere but must increase.
        var r = Route(SfrgList.Select(x => x.TimeDouble * 3600).ToArray(), SfrgList.Select(x => x.InflowCal).ToArray());
        for (var i = 0; i < SfrgList.Count; i++)
        {
            SfrgList[i].OutflowCal = r[i].O;
            SfrgList[i].WaterLevelCal = r[i].Z;
        }
        return SfrgList;
    }

    /// <summary>
    /// Inflow recovered from a routing process: Ī = ΔV·10⁴/Δt + Ō over each step.
    /// </summary>
    public List<FloodRountingDataArray> InflowSub()
    {
        var zv = Curve(FrZvList.Select(x => (x.Z, x.V)));
        var p = FrProcessList.OrderBy(x => x.Rksj).ToList();
        // Storage is re-read from each level on the Z–V curve, not copied from the process rows.
        var v = p.Select(x => CurveInterpolation.Linear(zv, x.WaterLevel)).ToArray();
        // The first row has no earlier step, so its inflow is set to its own outflow. Example:
        // storage rising from 100 to 136 over 3600 s, with outflows 20 then 40, gives 36e4/3600 +
        // 30 = 130.
        return p.Select((x, i) => new FloodRountingDataArray
        {
            Rksj = x.Rksj, Outflow = x.Outflow, WaterLevel = x.WaterLevel, Storage = v[i],
            Inflow = i == 0 ? x.Outflow : (v[i] - v[i - 1]) * 1e4 / (x.Rksj - p[i - 1].Rksj).TotalSeconds + (x.Outflow + p[i - 1].Outflow) / 2
        }).ToList();
    }

    // from Z1 each step finds Z2 (bisection within the Z–V curve) with
    // (V(Z2) − V(Z1))·10⁴ = ((I1 + I2)/2 − (O1 + O2)/2)·Δt, O = Q(Z); t in s
    private (double Z, double V, double O)[] Route(double[] t, double[] inflow)
    {
        var zv = Curve(FrZvList.Select(x => (x.Z, x.V)));
        var zq = Curve(FrZqList.Select(x => (x.Z, x.Q)));
        var r = new (double Z, double V, double O)[t.Length];
        if (t.Length == 0)
            return r;
        r[0] = (StartLevel, CurveInterpolation.Linear(zv, StartLevel), CurveInterpolation.Linear(zq, StartLevel));
        for (var i = 1; i < t.Length; i++)
        {
            var dt = t[i] - t[i - 1];
            var p = r[i - 1];
            // Bisection stays within the Z–V curve's levels, so when no root lies inside, the
            // level settles at one end of the curve.
            double lo = zv[0].X, hi = zv[^1].X;
            while (hi - lo > 1e-7)
            {
                var mid = (lo + hi) / 2;
                var excess = (CurveInterpolation.Linear(zv, mid) - p.V) * 1e4 - ((inflow[i - 1] + inflow[i]) / 2 - (p.O + CurveInterpolation.Linear(zq, mid)) / 2) * dt;
                // Excess rises with the trial level when V and Q rise with Z, so a positive excess
                // means the level is too high. Example: V = 100(Z − 100), Q = 10(Z − 100), start
                // 100, and inflow 0 then 200 over 3600 s give Z ≈ 100.354 and O ≈ 3.54.
                if (excess > 0) hi = mid; else lo = mid;
            }
            var z = (lo + hi) / 2;
            r[i] = (z, CurveInterpolation.Linear(zv, z), CurveInterpolation.Linear(zq, z));
        }
        return r;
    }

    /// <summary>
    /// Ordering by level makes zv[0] and zv[^1] the lowest and highest levels that serve as Route's
    /// bisection bounds.
    /// </summary>
    private static (double X, double Y)[] Curve(IEnumerable<(double, double)> points) => points.OrderBy(x => x.Item1).Select(x => (x.Item1, x.Item2)).ToArray();
}

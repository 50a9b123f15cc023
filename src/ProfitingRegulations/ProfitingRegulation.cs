/*
 * Runs a sequential reservoir water balance. Storage starts at the volume for StartLevel, and each
 * period adds inflow minus demand. The result is clamped between the dead and normal volumes, with
 * any excess recorded as spill and any deficit as shortage. PrSub reorders PrrList by Sksd and
 * fills every row and the three summaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.CurveZavs;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.ProfitingRegulations;

/// <summary>
/// 径流年调节: period-by-period water balance between the dead and the normal level.
/// </summary>
public class ProfitingRegulation : FullAuditedAggregateRoot<Guid>
{
    public Guid? CalculationID { get; set; }
    public Guid? CalculationProfitingRegulationResultID { get; set; }
    public Guid? CalculationCurveZavID { get; set; }
    public double NormalLevel { get; set; }
    public double DeadLevel { get; set; }
    public double StartLevel { get; set; }
    /// <summary>兴利库容 V(normal) − V(dead), 10⁴ m³</summary>
    public double UsableStorage { get; set; }
    /// <summary>总弃水量, 10⁴ m³</summary>
    public double TotalSpill { get; set; }
    /// <summary>保证率, % of periods without shortage</summary>
    public double GuaranteeRate { get; set; }
    public List<ProfitingRegulationResult> PrrList { get; set; }
    public List<CurveZav> ZavList { get; set; }

    public void PrSub()
    {
        // Level–storage pairs sorted by level for level-to-volume lookups; a null ZavList is read
        // as empty.
        var zv = (ZavList ?? new List<CurveZav>()).OrderBy(x => x.Z).Select(x => (x.Z, x.V)).ToList();
        // The same points swapped and sorted by volume, for the reverse lookup of each period's
        // end level.
        var vz = zv.Select(p => (p.V, p.Z)).OrderBy(p => p.V).ToList();
        var vNormal = CurveInterpolation.Linear(zv, NormalLevel);
        var vDead = CurveInterpolation.Linear(zv, DeadLevel);
        UsableStorage = vNormal - vDead;
        TotalSpill = 0;
        GuaranteeRate = 0;
        // With no periods, only UsableStorage is set, and a null PrrList stays null.
        if (PrrList == null || PrrList.Count == 0) return;
        // Order matters because each period starts from the previous end storage; the list is
        // replaced, not sorted in place.
        PrrList = PrrList.OrderBy(x => x.Sksd).ToList();
        var v = CurveInterpolation.Linear(zv, StartLevel);
        foreach (var r in PrrList)
        {
            var seconds = r.Days * 86400.0;
            r.StorageStart = v;
            // Flows are in m³/s and storage in 10⁴ m³; for example, 30 days with inflow 20 and
            // demand 12 adds 8 × 2,592,000 / 1e4 = 2073.6.
            v += (r.Inflow - r.Demand) * seconds / 1e4;
            r.Spill = 0;
            r.Shortage = 0;
            if (v > vNormal)
            {
                TotalSpill += v - vNormal;
                // Spill and shortage are reported as flows, spreading the volume beyond the limit
                // over the period, whereas TotalSpill sums the volumes.
                r.Spill = (v - vNormal) * 1e4 / seconds;
                v = vNormal;
            }
            else if (v < vDead)
            {
                r.Shortage = (vDead - v) * 1e4 / seconds;
                v = vDead;
            }
            r.Supply = r.Demand - r.Shortage;
            r.StorageEnd = v;
            r.WaterLevelEnd = CurveInterpolation.Linear(vz, v);
        }
        // Percentage of periods with exactly zero shortage; for example, 11 of 12 gives 91.67.
        GuaranteeRate = 100.0 * PrrList.Count(x => x.Shortage == 0) / PrrList.Count;
    }
}

using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.DischargeCapacitys;

/// <summary>
/// 溢洪道泄流能力: free overflow of a gated crest, Q = σ·ε·m·n·b·√(2g)·H^1.5
/// </summary>
public class DischargeCapacity : FullAuditedAggregateRoot<Guid>
{
    public Guid? CalculationID { get; set; }
    public Guid? CalculationCurveZqID { get; set; }
    /// <summary>堰顶高程 (m)</summary>
    public double CrestElevation { get; set; }
    /// <summary>孔数</summary>
    public int HoleNum { get; set; }
    /// <summary>单孔净宽 (m)</summary>
    public double HoleWidth { get; set; }
    /// <summary>流量系数 m</summary>
    public double DischargeCoefficient { get; set; }
    /// <summary>侧收缩系数 ε</summary>
    public double ContractionCoefficient { get; set; }
    /// <summary>淹没系数 σ (1 when free)</summary>
    public double SubmergenceCoefficient { get; set; }
    public double ZMax { get; set; }
    public double ZStep { get; set; }
    public List<CurveZq> CurveZqList { get; set; }

    /// <summary>
    /// Z–Q curve from the crest to ZMax by ZStep (ZMax included).
    /// </summary>
    public void DcCurveZqSub()
    {
        CurveZqList = new List<CurveZq>();
        if (ZStep <= 0) return;
        var k = SubmergenceCoefficient * ContractionCoefficient * DischargeCoefficient * HoleNum * HoleWidth * Math.Sqrt(2 * 9.81);
        // rows keep the scheme's curve id, or Guid.Empty so that saving files them under a new one
        var calId = CalculationCurveZqID ?? Guid.Empty;
        for (var i = 0; ; i++)
        {
            var z = Math.Round(CrestElevation + i * ZStep, 6);
            if (z >= ZMax) z = ZMax;
            CurveZqList.Add(new CurveZq { CalculationID = calId, Z = z, Q = k * Math.Pow(Math.Max(z - CrestElevation, 0), 1.5) });
            if (z >= ZMax) break;
        }
    }
}

using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.ProfitingRegulations;

/// <summary>
/// One period of the regulation year; flows in m³/s, storages in 10⁴ m³.
/// </summary>
public class ProfitingRegulationResult : FullAuditedAggregateRoot<Guid>
{
    public Guid? CalculationID { get; set; }
    /// <summary>时段序号</summary>
    public int Sksd { get; set; }
    public int Days { get; set; }
    public double Inflow { get; set; }
    public double Demand { get; set; }
    public double StorageStart { get; set; }
    public double StorageEnd { get; set; }
    public double WaterLevelEnd { get; set; }
    public double Supply { get; set; }
    public double Spill { get; set; }
    public double Shortage { get; set; }
}

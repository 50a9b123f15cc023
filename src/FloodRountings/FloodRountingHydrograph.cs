using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.FloodRountings;

/// <summary>
/// 入库洪水过程: time and inflow (m³/s)
/// </summary>
public class FloodRountingHydrograph : FullAuditedAggregateRoot<Guid>
{
    public Guid? CalculationID { get; set; }
    public DateTime Rksj { get; set; }
    public double Inflow { get; set; }
}

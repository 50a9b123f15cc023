/*
 * Stored discharge at a mileage for one calculation, as a full-audited ABP aggregate.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles
{
    public class FloodRountingCondition : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public double Mileage { get; set; }
        public double Discharge { get; set; }
    }
}

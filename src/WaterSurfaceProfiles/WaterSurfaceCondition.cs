/*
 * An observed water level at a mileage. WtsfSub starts from the highest-mileage one and checks the
 * profile against each one.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles
{
    public class WaterSurfaceCondition : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public double Mileage { get; set; }
        public double WaterLevel { get; set; }
    }
}

/*
 * Comparison row that WtsfSub adds for each observed condition. ComputedLevel is interpolated from
 * the profile, and Difference is ComputedLevel minus KnownLevel.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles
{
    public class WaterSurfaceCurveResult : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public double Mileage { get; set; }
        public double KnownLevel { get; set; }
        public double ComputedLevel { get; set; }
        public double Difference { get; set; }
    }
}

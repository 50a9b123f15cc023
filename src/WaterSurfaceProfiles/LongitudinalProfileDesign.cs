/*
 * Stored bed elevation at a mileage, linked to a calculation by CalculationID.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles
{
    public class LongitudinalProfileDesign : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public double Mileage { get; set; }
        public double BedElevation { get; set; }
    }
}

/*
 * Stored layout entry: a mileage with its DmTypeNumber and local loss coefficient, linked to a
 * calculation.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles
{
    public class HorizontalSectionLayout : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public double Mileage { get; set; }
        public int DmTypeNumber { get; set; }
        public double LocalLossCoefficient { get; set; }
    }
}

/*
 * Stored section type: a DmTypeNumber with bottom width, side slope and roughness, linked to a
 * calculation by CalculationID.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles
{
    public class RiverSectionDesign : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public int DmTypeNumber { get; set; }
        public double BottomWidth { get; set; }
        public double SideSlope { get; set; }
        public double Roughness { get; set; }
    }
}

/*
 * Read-side row of the section type table: a DmTypeNumber with bottom width, side slope and
 * roughness.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos
{
    public class RiverSectionDesignDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; } = Guid.Empty; // Guid.Empty marks a row not yet saved
        public int DmTypeNumber { get; set; }
        public double BottomWidth { get; set; }
        public double SideSlope { get; set; }
        public double Roughness { get; set; }
    }
}

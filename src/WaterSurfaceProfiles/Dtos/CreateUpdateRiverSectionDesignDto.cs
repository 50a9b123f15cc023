/*
 * Create/update input for one section type: its DmTypeNumber with bottom width, side slope and
 * roughness.
 */
using System;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos
{
    public class CreateUpdateRiverSectionDesignDto
    {
        public Guid? CalculationID { get; set; }
        public int DmTypeNumber { get; set; }
        public double BottomWidth { get; set; }
        public double SideSlope { get; set; }
        public double Roughness { get; set; }
    }
}

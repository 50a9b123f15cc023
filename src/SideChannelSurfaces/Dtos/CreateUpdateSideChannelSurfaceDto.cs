/*
 * Input for a side channel profile: total discharge Q, channel length, trapezoid bottom width and
 * side slope, roughness, bed slope, bed elevation at the downstream end, and the number of
 * segments.
 */
using System;

namespace Sylavex.EngineeringService.SideChannelSurfaces.Dtos
{
    public class CreateUpdateSideChannelSurfaceDto
    {
        public Guid? CalculationID { get; set; }
        public double Q { get; set; }
        public double Length { get; set; }
        public double BottomWidth { get; set; }
        public double SideSlope { get; set; }
        public double Roughness { get; set; }
        public double Slope { get; set; }
        public double EndBedElevation { get; set; }
        public int Segments { get; set; }
    }
}

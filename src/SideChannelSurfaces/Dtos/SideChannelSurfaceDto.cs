/*
 * Side channel profile returned to clients, with its inputs and the optional Calculation. Five
 * node arrays, each with Segments + 1 entries (at least two), run from X = 0 upstream to X =
 * Length downstream: distance, local discharge, depth, water level and velocity. The level at X =
 * 0 is repeated as UpstreamWaterLevel.
 */
using System;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.SideChannelSurfaces.Dtos
{
    public class SideChannelSurfaceDto : EntityDto<Guid>
    {
        public CalculationDto Calculation { get; set; }
        public Guid? CalculationID { get; set; }
        public double Q { get; set; }
        public double Length { get; set; }
        public double BottomWidth { get; set; }
        public double SideSlope { get; set; }
        public double Roughness { get; set; }
        public double Slope { get; set; }
        public double EndBedElevation { get; set; }
        public int Segments { get; set; }
        public double[] X { get; set; }
        public double[] Qx { get; set; }
        public double[] Depth { get; set; }
        public double[] WaterLevel { get; set; }
        public double[] Velocity { get; set; }
        public double UpstreamWaterLevel { get; set; }
    }
}

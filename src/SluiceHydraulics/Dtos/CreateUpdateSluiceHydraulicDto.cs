/*
 * Input for a sluice discharge check: number and width of holes, bottom elevation, upstream and
 * downstream levels, approach width and velocity, and the design discharge to be met.
 */
using System;

namespace Sylavex.EngineeringService.SluiceHydraulics.Dtos
{
    public class CreateUpdateSluiceHydraulicDto
    {
        public Guid? CalculationID { get; set; }
        public int HoleNum { get; set; }
        public double HoleWidth { get; set; }
        public double BottomElevation { get; set; }
        public double UpstreamLevel { get; set; }
        public double DownstreamLevel { get; set; }
        public double UpstreamWidth { get; set; }
        public double ApproachVelocity { get; set; }
        public double DesignDischarge { get; set; }
    }
}

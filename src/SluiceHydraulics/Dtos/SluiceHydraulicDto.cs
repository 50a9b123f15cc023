/*
 * Sluice record returned to clients, with its inputs and the optional Calculation. Its results
 * mirror SluiceHydraulic: total head H0, contraction factor Epsilon, submergence factor Sigma,
 * weir discharge Q, and FlagOk when Q reaches the design discharge. QHole holds the last
 * gate-opening discharge.
 */
using System;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.SluiceHydraulics.Dtos
{
    public class SluiceHydraulicDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public CalculationDto Calculation { get; set; }
        public int HoleNum { get; set; }
        public double HoleWidth { get; set; }
        public double BottomElevation { get; set; }
        public double UpstreamLevel { get; set; }
        public double DownstreamLevel { get; set; }
        public double UpstreamWidth { get; set; }
        public double ApproachVelocity { get; set; }
        public double DesignDischarge { get; set; }
        public double H0 { get; set; }
        public double Epsilon { get; set; }
        public double Sigma { get; set; }
        public double Q { get; set; }
        public bool FlagOk { get; set; }
        public double QHole { get; set; }
    }
}

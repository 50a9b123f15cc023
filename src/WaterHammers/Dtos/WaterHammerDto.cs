/*
 * Read-side view of a water hammer record: the pipe inputs, the linked calculation, and every
 * value PwhSub computes. These run from wave speed and the 2L/a time, through ρ, σ, the
 * direct-hammer flag and the relative rise Xi, to DeltaH and HMax.
 */
using System;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.WaterHammers.Dtos
{
    public class WaterHammerDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public CalculationDto Calculation { get; set; }
        public double L { get; set; }
        public double D { get; set; }
        public double Thickness { get; set; }
        public double E { get; set; }
        public double H0 { get; set; }
        public double Q0 { get; set; }
        public double Ts { get; set; }
        public double WaveSpeed { get; set; }
        public double Tr { get; set; }
        public double Rho { get; set; }
        public double Sigma { get; set; }
        public bool FlagDirect { get; set; }
        public double Xi { get; set; }
        public double DeltaH { get; set; }
        public double HMax { get; set; }
    }
}

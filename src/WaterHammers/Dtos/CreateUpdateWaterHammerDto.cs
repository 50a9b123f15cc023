/*
 * Create/update input for a single-pipe water hammer check: pipe geometry and modulus, initial
 * head H0, flow Q0 and closure time Ts.
 */
using System;

namespace Sylavex.EngineeringService.WaterHammers.Dtos
{
    public class CreateUpdateWaterHammerDto
    {
        public Guid? CalculationID { get; set; }
        public double L { get; set; }
        public double D { get; set; }
        public double Thickness { get; set; }
        public double E { get; set; }
        public double H0 { get; set; }
        public double Q0 { get; set; }
        public double Ts { get; set; }
    }
}

/*
 * PwhSub computes the wave speed in an elastic pipe, the initial velocity from Q0 and D, and the
 * round-trip time 2L/a. A closure no longer than that time is direct hammer, with the rise a·v0/g.
 * Otherwise the relative rise comes from the ρ and σ parameters. HMax adds the rise to H0 in both
 * cases.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.WaterHammers
{
    // 水锤计算: valve closure in a single pipe; L, D, Thickness in m, E in Pa, Ts in s
    public class WaterHammer : FullAuditedAggregateRoot<Guid>
    {
        private const double G = 9.81;
        private const double K = 2.1e9; // bulk modulus of water, Pa
        public Guid? CalculationID { get; set; }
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

        public void PwhSub()
        {
            WaveSpeed = 1425 / Math.Sqrt(1 + K * D / (E * Thickness));
            var v0 = Q0 / (Math.PI * D * D / 4);
            Tr = 2 * L / WaveSpeed;
            Rho = WaveSpeed * v0 / (2 * G * H0);
            Sigma = L * v0 / (G * H0 * Ts);
            FlagDirect = Ts <= Tr;
            if (FlagDirect)
            {
                // Example: a = 1000 m/s and v0 = 2 m/s give ΔH ≈ 203.9 m.
                DeltaH = WaveSpeed * v0 / G;
                Xi = DeltaH / H0;
            }
            else
            {
                // first-phase hammer when ρ < 1, else the last (limit) phase
                Xi = Rho < 1 ? 2 * Sigma / (1 + Rho - Sigma) : Sigma / 2 * (Sigma + Math.Sqrt(Sigma * Sigma + 4));
                DeltaH = Xi * H0;
            }
            HMax = H0 + DeltaH;
        }
    }
}

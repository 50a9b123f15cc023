/*
 * Cal first forms the coefficient A from Ec and K0·(1 + Mu). It then uses the outer-to-inner
 * radius ratio to get the inner-face stress under InternalPressure, and flags cracking when that
 * stress exceeds Ft/K. The steel area depends only on K, pressure, radius and Fy.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.TunnelStructures
{
    // 圆形有压隧洞衬砌: thick cylinder in elastic rock
    public class TunnelStructure : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public double InnerRadius { get; set; }
        public double Thickness { get; set; }
        public double InternalPressure { get; set; }
        public double Ec { get; set; }
        public double Mu { get; set; }
        public double K0 { get; set; }
        public double Ft { get; set; }
        public double Fy { get; set; }
        public double K { get; set; }
        public double A { get; set; }
        public double SigmaTheta { get; set; }
        public bool FlagCrack { get; set; }
        public double SteelArea { get; set; }

        public void Cal()
        {
            double t = (InnerRadius + Thickness) / InnerRadius, t2 = t * t;
            double kr = K0 * (1 + Mu);
            A = (Ec - kr) / (Ec + kr);
            // Example: InnerRadius 2 and Thickness 0.5 give t² = 1.5625, so A = 1 yields
            // 2.5625/0.5625 ≈ 4.56 × pressure, and A = 0 yields exactly the pressure.
            SigmaTheta = InternalPressure * (t2 + A) / (t2 - A);
            FlagCrack = SigmaTheta > Ft / K;
            SteelArea = K * InternalPressure * InnerRadius * 1e6 / Fy;
        }
    }
}

/*
 * Computes sluice discharge in two ways from the same levels. DischargeCheck treats all holes as a
 * broad-crested weir, applying contraction and submergence factors, and compares the result with
 * DesignDischarge. DischargeCapacityHole gives the flow under a gate opening and also stores it in
 * QHole. Both rely on Head, the upstream level above the bottom, and TotalHead, which adds the
 * approach velocity head.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.SluiceHydraulics
{
    // 水闸水力计算: flat broad-crested weir and gate-controlled hole flow
    public class SluiceHydraulic : FullAuditedAggregateRoot<Guid>
    {
        private const double G = 9.81;
        public Guid? CalculationID { get; set; }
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

        private double Head => UpstreamLevel - BottomElevation;
        /// <summary>
        /// Adds the velocity head v²/2g; for example, 1 m/s adds about 0.051 m.
        /// </summary>
        private double TotalHead => Head + ApproachVelocity * ApproachVelocity / (2 * G);

        public void DischargeCheck()
        {
            const double m = 0.385;
            H0 = TotalHead;
            // an approach no wider than the hole gives no side contraction
            var r = UpstreamWidth > 0 ? Math.Min(HoleWidth / UpstreamWidth, 1) : 1;
            // For example, a width ratio of 0.5 gives 1 − 0.171·0.5·0.841 ≈ 0.928, while a ratio
            // of 1 gives 1.
            Epsilon = 1 - 0.171 * (1 - r) * Math.Pow(r, 0.25);
            var s = (DownstreamLevel - BottomElevation) / H0;
            // Flow counts as submerged once the tailwater depth reaches 0.8 of H0; for example, s
            // 0.9 gives 2.31·0.9·0.1^0.4 ≈ 0.828, and tailwater at or above H0 gives zero.
            Sigma = s >= 0.8 ? 2.31 * s * Math.Pow(Math.Max(1 - s, 0), 0.4) : 1;
            // Weir formula with m fixed at 0.385, over the combined width of all holes.
            Q = Sigma * Epsilon * m * HoleNum * HoleWidth * Math.Sqrt(2 * G) * Math.Pow(H0, 1.5);
            FlagOk = Q >= DesignDischarge;
        }

        // flow under a gate opening e of the given holes; hs = 0: free outflow
        public double DischargeCapacityHole(int holes, double opening, double hs)
        {
            var h0 = TotalHead;
            // The coefficient falls as the relative opening grows; for example, opening/Head 0.25
            // gives 0.556.
            var mu = 0.60 - 0.176 * opening / Head;
            // A non-positive Head yields zero whatever mu is; the head above hs is floored at
            // zero, so a tailwater above the total head gives no flow.
            QHole = Head > 0 ? mu * opening * holes * HoleWidth * Math.Sqrt(2 * G * Math.Max(h0 - hs, 0)) : 0;
            return QHole;
        }
    }
}

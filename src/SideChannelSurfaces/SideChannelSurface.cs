/*
 * Computes the water surface along a side channel whose discharge grows linearly from zero at the
 * head to Q at the outlet. ScsSub divides Length into equal segments and fixes critical depth at
 * the downstream node. It then steps upstream one node at a time, solving the step equation for
 * each new depth with SteadyUniformFlow's area, friction, critical-depth and bisection helpers.
 * Every result array is rebuilt on each call.
 */
using System;
using Sylavex.EngineeringService.SteadyUniformFlows;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.SideChannelSurfaces
{
    /// <summary>Water surface of a trapezoidal side channel (spatially varied flow, Hinds).</summary>
    public class SideChannelSurface : FullAuditedAggregateRoot<Guid>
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
        public double[] X { get; set; }
        public double[] Qx { get; set; }
        public double[] Depth { get; set; }
        public double[] WaterLevel { get; set; }
        public double[] Velocity { get; set; }
        public double UpstreamWaterLevel { get; set; }

        private double Area(double h) => SteadyUniformFlow.Area(BottomWidth, SideSlope, h);

        private double Friction(double v, double h) => SteadyUniformFlow.FrictionSlope(BottomWidth, SideSlope, Roughness, v, h);

        public void ScsSub()
        {
            const double g = SteadyUniformFlow.G;
            // A Segments value below one is treated as one, so there are always at least two
            // nodes.
            var n = Math.Max(Segments, 1);
            var dx = Length / n;
            X = new double[n + 1];
            Qx = new double[n + 1];
            Depth = new double[n + 1];
            WaterLevel = new double[n + 1];
            Velocity = new double[n + 1];
            for (int j = 0; j <= n; j++)
            {
                X[j] = j * dx;
                // Discharge rises linearly with distance, so Qx[0] is zero and Qx[n] equals Q.
                Qx[j] = Q * X[j] / Length;
            }
            // The outlet control is critical depth for the full Q.
            Depth[n] = SteadyUniformFlow.CriticalDepth(Q, BottomWidth, SideSlope);
            WaterLevel[n] = EndBedElevation + Depth[n];
            Velocity[n] = Q / Area(Depth[n]);
            for (int j = n - 1; j >= 0; j--)
            {
                // Δy = Q1(v1 + v2)/(g(Q1 + Q2))·(Δv + v2·ΔQ/Q1) + S̄f·Δx, with Q1 taken inside the bracket
                double q1 = Qx[j], q2 = Qx[j + 1], v2 = Velocity[j + 1], h2 = Depth[j + 1];
                // The bed rises upstream by Slope per metre from EndBedElevation; for example,
                // Slope 0.01, Length 100 and X 40 put it 0.6 above the end bed.
                var bed = EndBedElevation + Slope * (Length - X[j]);
                // At the head node the discharge is zero, so the velocity is zero without dividing
                // by the area.
                double V1(double h) => q1 == 0 ? 0 : q1 / Area(h);
                double F(double h)
                {
                    var v1 = V1(h);
                    var dy = (v1 + v2) / (g * (q1 + q2)) * (q1 * (v2 - v1) + v2 * (q2 - q1))
                        + (Friction(v1, h) + Friction(v2, h2)) / 2 * dx;
                    // F is zero where the trial water level exceeds the downstream level by
                    // exactly dy; the friction term averages the slopes at both ends of the step.
                    return bed + h - WaterLevel[j + 1] - dy;
                }
                var hc = SteadyUniformFlow.CriticalDepth(q1, BottomWidth, SideSlope);
                // If the residual at critical depth is already non-negative, critical depth is
                // kept; otherwise Bisect is given F and hc to find the root.
                Depth[j] = F(hc) >= 0 ? hc : SteadyUniformFlow.Bisect(F, hc);
                WaterLevel[j] = bed + Depth[j];
                Velocity[j] = V1(Depth[j]);
            }
            UpstreamWaterLevel = WaterLevel[0];
        }
    }
}

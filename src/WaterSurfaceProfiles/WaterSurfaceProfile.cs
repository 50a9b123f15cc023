/*
 * Builds a steady water surface profile point by point, marching from the highest mileage down to
 * the lowest. Inputs are sorted by mileage, and At picks the governing layout row and discharge
 * for each mileage; Sec maps the layout's DmTypeNumber to a RiverSectionDesign. Each point's depth
 * is solved from the point after it, and the finished profile is then interpolated at every
 * observed condition to fill WscrList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sylavex.EngineeringService.SteadyUniformFlows;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles
{
    /// <summary>Water surface profile of a river reach by the standard step method.</summary>
    public class WaterSurfaceProfile : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public Guid? CalculationRiverSectionDesignID { get; set; }
        public Guid? CalculationLongitudinalProfileDesignID { get; set; }
        public Guid? CalculationHorizontalSectionLayoutID { get; set; }
        public Guid? CalculationWaterSurfaceConditionID { get; set; }
        public Guid? CalculationFloodRountingConditionID { get; set; }
        public List<RiverSectionDesign> RsdList { get; set; }
        public List<LongitudinalProfileDesign> LpdList { get; set; }
        public List<HorizontalSectionLayout> HslList { get; set; }
        public List<WaterSurfaceCondition> WscList { get; set; }
        public List<FloodRountingCondition> FrcList { get; set; }
        public List<WaterSurfaceCurveDataArray> WscdaList { get; set; }
        public List<WaterSurfaceCurveResult> WscrList { get; set; }

        private const double G = SteadyUniformFlow.G;

        // Section type and discharge at a mileage: the last row at or above it (the first row above the first).
        private static T At<T>(List<T> rows, Func<T, double> mileage, double m)
            => rows.LastOrDefault(x => mileage(x) <= m + 1e-9) ?? rows[0];

        /// <summary>
        /// Hands the mean velocity q / A(h), together with the section's width, side slope and
        /// roughness, to SteadyUniformFlow.FrictionSlope.
        /// </summary>
        private static double Friction(RiverSectionDesign s, double q, double h)
            => SteadyUniformFlow.FrictionSlope(s.BottomWidth, s.SideSlope, s.Roughness, q / SteadyUniformFlow.Area(s.BottomWidth, s.SideSlope, h), h);

        /// <summary>
        /// The Froude number divides velocity by sqrt(G·A/T), where A/T is the hydraulic depth from
        /// the section's area and top width at depth h.
        /// </summary>
        private static WaterSurfaceCurveDataArray Point(LongitudinalProfileDesign p, RiverSectionDesign s, double q, double h)
        {
            var a = SteadyUniformFlow.Area(s.BottomWidth, s.SideSlope, h);
            var v = q / a;
            return new WaterSurfaceCurveDataArray
            {
                Mileage = p.Mileage, BedElevation = p.BedElevation, Discharge = q, Depth = h,
                WaterLevel = p.BedElevation + h, Velocity = v,
                Froude = v / Math.Sqrt(G * a / SteadyUniformFlow.Top(s.BottomWidth, s.SideSlope, h)),
            };
        }

        /// <summary>
        /// Both output lists are replaced first, so a run that stops on missing input leaves them
        /// empty rather than holding an earlier result.
        /// </summary>
        public void WtsfSub()
        {
            WscdaList = new List<WaterSurfaceCurveDataArray>();
            WscrList = new List<WaterSurfaceCurveResult>();
            var pts = (LpdList ?? new()).OrderBy(x => x.Mileage).ToList();
            var hsl = (HslList ?? new()).OrderBy(x => x.Mileage).ToList();
            var frc = (FrcList ?? new()).OrderBy(x => x.Mileage).ToList();
            var wsc = (WscList ?? new()).OrderBy(x => x.Mileage).ToList();
            if (pts.Count == 0 || hsl.Count == 0 || frc.Count == 0 || wsc.Count == 0 || RsdList == null) return;
            // First throws if no section design carries the governing layout's DmTypeNumber.
            RiverSectionDesign Sec(double m) => RsdList.First(x => x.DmTypeNumber == At(hsl, y => y.Mileage, m).DmTypeNumber);
            double Q(double m) => At(frc, y => y.Mileage, m).Discharge;

            var n = pts.Count - 1;
            var res = new WaterSurfaceCurveDataArray[n + 1];
            // The march starts at the highest-mileage point, with its depth set so that its level
            // equals the highest-mileage observed level.
            res[n] = Point(pts[n], Sec(pts[n].Mileage), Q(pts[n].Mileage), wsc[^1].WaterLevel - pts[n].BedElevation);
            for (int i = n - 1; i >= 0; i--)
            {
                // Z1 + v1²/2g = Z2 + v2²/2g + Δs·(J1 + J2)/2 + ξ·|v1² − v2²|/2g, solved for Z1 on the subcritical branch
                var d = res[i + 1];
                var s2 = Sec(d.Mileage);
                var s1 = Sec(pts[i].Mileage);
                var q1 = Q(pts[i].Mileage);
                // The local loss coefficient comes from the layout that governs the downstream
                // point. ds is positive because pts is sorted ascending.
                var xi = At(hsl, y => y.Mileage, d.Mileage).LocalLossCoefficient;
                var ds = d.Mileage - pts[i].Mileage;
                // rhs gathers the known downstream terms. F(h) is the balance residual for the
                // upstream point at trial depth h and is zero at the solution.
                var rhs = d.WaterLevel + d.Velocity * d.Velocity / 2 / G + ds * Friction(s2, d.Discharge, d.Depth) / 2;
                double F(double h)
                {
                    var v1 = q1 / SteadyUniformFlow.Area(s1.BottomWidth, s1.SideSlope, h);
                    return pts[i].BedElevation + h + v1 * v1 / 2 / G - ds * Friction(s1, q1, h) / 2
                        - xi * Math.Abs(v1 * v1 - d.Velocity * d.Velocity) / 2 / G - rhs;
                }
                // When the residual at critical depth is already non-negative, the point is set at
                // critical depth; otherwise F and hc go to SteadyUniformFlow.Bisect.
                var hc = SteadyUniformFlow.CriticalDepth(q1, s1.BottomWidth, s1.SideSlope);
                res[i] = Point(pts[i], s1, q1, F(hc) >= 0 ? hc : SteadyUniformFlow.Bisect(F, hc));
            }
            WscdaList = res.ToList();

            foreach (var c in wsc)
            {
                // k is the start of the segment. Because it is clamped to 0..n−1, conditions below
                // the first point use the first segment and conditions beyond the last point use
                // the final one.
                var k = Math.Clamp(Array.FindLastIndex(res, x => x.Mileage <= c.Mileage), 0, Math.Max(n - 1, 0));
                var z = res[k].WaterLevel;
                if (n > 0)
                {
                    // t is clamped to 0..1, so outside the profile the end level is held. For
                    // example, points at 100 and 200 with levels 10 and 12 give 11 at 150. With a
                    // single point (n = 0), that point's level is used.
                    var t = Math.Clamp((c.Mileage - res[k].Mileage) / (res[k + 1].Mileage - res[k].Mileage), 0, 1);
                    z += t * (res[k + 1].WaterLevel - z);
                }
                WscrList.Add(new WaterSurfaceCurveResult { Mileage = c.Mileage, KnownLevel = c.WaterLevel, ComputedLevel = z, Difference = z - c.WaterLevel });
            }
        }
    }
}

/*
 * Persisted gravity retaining wall with full auditing. GrwSub reads the input properties and
 * overwrites every computed property and flag in one pass, so it must run after the inputs are set
 * and before any result is read.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.GravityRetainingWalls
{
    // 重力式挡土墙: vertical back, battered front; toe at x = 0, heel at x = B
    public class GravityRetainingWall : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public double H { get; set; }
        public double TopWidth { get; set; }
        public double BottomWidth { get; set; }
        public double WallUnitWeight { get; set; }
        public double SoilUnitWeight { get; set; }
        public double Phi { get; set; }
        public double Surcharge { get; set; }
        public double Friction { get; set; }
        public double AllowableBearing { get; set; }
        public double Ka { get; set; }
        public double Ea { get; set; }
        public double W { get; set; }
        public double Kc { get; set; }
        public double K0 { get; set; }
        public double Eccentricity { get; set; }
        public double SigmaMax { get; set; }
        public double SigmaMin { get; set; }
        public bool FlagSliding { get; set; }
        public bool FlagOverturning { get; set; }
        public bool FlagBearing { get; set; }

        public void GrwSub()
        {
            double b = TopWidth, B = BottomWidth, c = B - b;
            // Rankine active coefficient from Phi in degrees; Phi = 30 gives tan²30° = 1/3.
            Ka = Math.Pow(Math.Tan((45 - Phi / 2) * Math.PI / 180), 2);
            // e1 is the triangular soil thrust, acting at H/3, and e2 the uniform surcharge
            // thrust, acting at H/2; z below is the height of their resultant above the base.
            double e1 = 0.5 * SoilUnitWeight * H * H * Ka, e2 = Surcharge * H * Ka;
            Ea = e1 + e2;
            double z = (e1 * H / 3 + e2 * H / 2) / Ea;
            // rectangle under the top plus the front triangle
            double w1 = WallUnitWeight * b * H, w2 = WallUnitWeight * c * H / 2;
            W = w1 + w2;
            // Moments are taken about the toe: the rectangle against the vertical back has its
            // centroid at B − b/2, and the front triangle has its centroid at 2c/3.
            double mw = w1 * (B - b / 2) + w2 * 2 * c / 3;
            Kc = Friction * W / Ea;
            K0 = mw / (Ea * z);
            // The resultant lands (mw − Ea·z)/W from the toe, and Eccentricity is its offset from
            // mid-base. Example: H 5, b 1, B 3, unit weights 22 and 18, Phi 30 and surcharge 10
            // give Ea 91.67, z 1.82, W 220 and mw 421.67, so Eccentricity is 0.34, SigmaMax 123.3,
            // SigmaMin 23.3 and K0 2.53.
            Eccentricity = B / 2 - (mw - Ea * z) / W;
            SigmaMax = W / B * (1 + 6 * Eccentricity / B);
            // Once Eccentricity exceeds B/6, SigmaMin comes out negative as computed.
            SigmaMin = W / B * (1 - 6 * Eccentricity / B);
            // With friction 0.5 in the example, Kc is 110/91.67 = 1.2, so the sliding check fails.
            FlagSliding = Kc >= 1.3;
            FlagOverturning = K0 >= 1.6;
            FlagBearing = SigmaMax <= AllowableBearing;
        }
    }
}

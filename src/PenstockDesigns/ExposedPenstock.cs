/*
 * Checks an exposed steel penstock against internal pressure. SpdSub reads the inputs and
 * overwrites every result property in one pass, so it must run after the inputs are set and again
 * after any change. Pressure drives the hoop stress, the axial stress is half of that, and FlagOk
 * combines the combined-stress, required-thickness and minimum-thickness checks.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.PenstockDesigns
{
    // 明钢管计算: D in m, Thickness and Corrosion in mm, heads in m, stresses in MPa
    public class ExposedPenstock : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public double D { get; set; }
        public double Thickness { get; set; }
        public double Corrosion { get; set; }
        public double H0 { get; set; }
        public double DeltaH { get; set; }
        public double Fy { get; set; }
        public double WeldCoefficient { get; set; }
        public double AllowableRatio { get; set; } = 0.55;
        public double P { get; set; }
        public double SigmaTheta { get; set; }
        public double SigmaX { get; set; }
        public double Sigma { get; set; }
        public double AllowableStress { get; set; }
        public double RequiredThickness { get; set; }
        public double MinThickness { get; set; }
        public bool FlagOk { get; set; }

        public void SpdSub()
        {
            var dmm = D * 1000;
            // Converts the total head (H0 plus DeltaH) in metres of water to MPa; for example, 120
            // m gives 1.1772 MPa.
            P = 0.00981 * (H0 + DeltaH);
            // Uses the net thickness; if Thickness equals Corrosion, the division gives infinity
            // or NaN and FlagOk ends false.
            SigmaTheta = P * dmm / 2 / (Thickness - Corrosion);
            SigmaX = SigmaTheta / 2;
            Sigma = Math.Sqrt(SigmaTheta * SigmaTheta + SigmaX * SigmaX - SigmaTheta * SigmaX);
            AllowableStress = AllowableRatio * Fy;
            RequiredThickness = P * dmm / (2 * WeldCoefficient * AllowableStress) + Corrosion;
            MinThickness = dmm / 800 + 4;
            // Example: D 2 m, heads 120 m, Thickness 20, Corrosion 2, Fy 345, weld 0.95. Sigma is
            // 56.6, under the limit of 180.3; required thickness is 8.53 mm and minimum is 6.5 mm,
            // so the result is true.
            FlagOk = Sigma <= WeldCoefficient * AllowableStress && Thickness >= RequiredThickness && Thickness >= MinThickness;
        }
    }
}

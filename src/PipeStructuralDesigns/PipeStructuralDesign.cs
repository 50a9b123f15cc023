using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.PipeStructuralDesigns
{
    // 管道结构计算: buried circular pipe per metre; D, Thickness, CoverDepth in m, γs in kN/m3, p in kPa
    public class PipeStructuralDesign : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public double D { get; set; }
        public double Thickness { get; set; }
        public double CoverDepth { get; set; }
        public double SoilUnitWeight { get; set; }
        public double Cd { get; set; }
        public double InternalPressure { get; set; }
        public double TensileStrength { get; set; }
        public bool FlagOk { get; set; }
        public List<PipeStructuralDesignResult> PsdrList { get; set; }

        public void PsdSub()
        {
            var r = D / 2;
            var q = Cd * SoilUnitWeight * CoverDepth;
            var earthM = q * r * r / 4;
            // axial force: tension positive (earth thrust compresses the ring)
            PsdrList = new List<PipeStructuralDesignResult>
            {
                Row("土压力", earthM, -q * r),
                Row("内水压力", 0, InternalPressure * r),
                Row("组合", earthM, (InternalPressure - q) * r),
            };
            FlagOk = PsdrList[2].Stress <= TensileStrength;
        }

        // Stress: the tensile-side fibre N/t + 6M/t², kPa → MPa
        private PipeStructuralDesignResult Row(string loadCase, double m, double n) => new PipeStructuralDesignResult
        {
            LoadCase = loadCase,
            Moment = m,
            AxialForce = n,
            Stress = (n / Thickness + 6 * m / (Thickness * Thickness)) / 1000,
        };
    }
}

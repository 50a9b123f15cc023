/*
 * Exposed penstock record returned to clients. It carries the same inputs as the create/update
 * DTO, the optional linked Calculation, and fields mirroring what ExposedPenstock.SpdSub computes:
 * pressure, hoop, axial and combined stress, allowable stress, and required and minimum thickness.
 * FlagOk is true only when all three checks pass.
 */
using System;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.PenstockDesigns.Dtos
{
    public class ExposedPenstockDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public CalculationDto Calculation { get; set; }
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
    }
}

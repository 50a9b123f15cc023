/*
 * Input for creating or updating an exposed penstock check: pipe diameter, wall and corrosion
 * thickness, heads, yield strength and weld coefficient. AllowableRatio defaults to 0.55 when the
 * caller omits it.
 */
using System;

namespace Sylavex.EngineeringService.PenstockDesigns.Dtos
{
    public class CreateUpdateExposedPenstockDto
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
    }
}

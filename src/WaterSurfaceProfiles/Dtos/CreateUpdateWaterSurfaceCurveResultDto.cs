/*
 * Create/update shape holding a known level, a computed level and a Difference value at one
 * mileage.
 */
using System;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos
{
    public class CreateUpdateWaterSurfaceCurveResultDto
    {
        public Guid? CalculationID { get; set; }
        public double Mileage { get; set; }
        public double KnownLevel { get; set; }
        public double ComputedLevel { get; set; }
        public double Difference { get; set; }
    }
}

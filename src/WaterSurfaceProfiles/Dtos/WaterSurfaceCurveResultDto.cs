/*
 * Read-side row holding a known level, a computed level and a Difference value at one mileage.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos
{
    public class WaterSurfaceCurveResultDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public double Mileage { get; set; }
        public double KnownLevel { get; set; }
        public double ComputedLevel { get; set; }
        public double Difference { get; set; }
    }
}

/*
 * Read-side row of computed profile results at one mileage: bed elevation, discharge, depth, water
 * level, velocity and Froude number, with its Guid Id.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos
{
    public class WaterSurfaceCurveDataArrayDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public double Mileage { get; set; }
        public double BedElevation { get; set; }
        public double Discharge { get; set; }
        public double Depth { get; set; }
        public double WaterLevel { get; set; }
        public double Velocity { get; set; }
        public double Froude { get; set; }
    }
}

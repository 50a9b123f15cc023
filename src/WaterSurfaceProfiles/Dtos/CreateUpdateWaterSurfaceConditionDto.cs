/*
 * Create/update input for one known water level at a given mileage.
 */
using System;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos
{
    public class CreateUpdateWaterSurfaceConditionDto
    {
        public Guid? CalculationID { get; set; }
        public double Mileage { get; set; }
        public double WaterLevel { get; set; }
    }
}

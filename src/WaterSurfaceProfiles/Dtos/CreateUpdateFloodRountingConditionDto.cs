/*
 * Create/update input for one discharge entry at a given mileage.
 */
using System;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos
{
    public class CreateUpdateFloodRountingConditionDto
    {
        public Guid? CalculationID { get; set; }
        public double Mileage { get; set; }
        public double Discharge { get; set; }
    }
}

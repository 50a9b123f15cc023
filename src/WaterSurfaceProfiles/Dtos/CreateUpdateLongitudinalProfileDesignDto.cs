/*
 * Create/update input for one bed elevation at a given mileage.
 */
using System;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos
{
    public class CreateUpdateLongitudinalProfileDesignDto
    {
        public Guid? CalculationID { get; set; }
        public double Mileage { get; set; }
        public double BedElevation { get; set; }
    }
}

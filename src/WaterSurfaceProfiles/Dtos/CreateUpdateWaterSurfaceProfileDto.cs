/*
 * Create/update input for a water surface profile: the calculation it belongs to, plus one
 * reference to each of the five input tables it draws on.
 */
using System;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos
{
    public class CreateUpdateWaterSurfaceProfileDto
    {
        public Guid? CalculationID { get; set; }
        public Guid? CalculationRiverSectionDesignID { get; set; }
        public Guid? CalculationLongitudinalProfileDesignID { get; set; }
        public Guid? CalculationHorizontalSectionLayoutID { get; set; }
        public Guid? CalculationWaterSurfaceConditionID { get; set; }
        public Guid? CalculationFloodRountingConditionID { get; set; }
    }
}

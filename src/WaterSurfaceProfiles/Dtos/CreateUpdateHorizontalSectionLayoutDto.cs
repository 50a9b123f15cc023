/*
 * Create/update input for one layout entry: a mileage, its DmTypeNumber and a local loss
 * coefficient.
 */
using System;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos
{
    public class CreateUpdateHorizontalSectionLayoutDto
    {
        public Guid? CalculationID { get; set; }
        public double Mileage { get; set; }
        public int DmTypeNumber { get; set; }
        public double LocalLossCoefficient { get; set; }
    }
}

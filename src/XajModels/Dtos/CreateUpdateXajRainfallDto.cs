/*
 * Create or update input for one station's rainfall value, without the Id.
 */
using System;

namespace Sylavex.EngineeringService.XajModels.Dtos
{
    public class CreateUpdateXajRainfallDto
    {
        public Guid? CalculationID { get; set; }
        public string WaterObjectCode { get; set; }
        public double Dt { get; set; }
        public double P { get; set; }
    }
}

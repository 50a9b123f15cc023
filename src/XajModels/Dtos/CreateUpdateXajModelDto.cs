/*
 * Create or update input for an XajModel scheme. It carries only the linking group IDs and the
 * time step Dt, and none of the computed arrays.
 */
using System;

namespace Sylavex.EngineeringService.XajModels.Dtos
{
    public class CreateUpdateXajModelDto
    {
        public Guid? CalculationID { get; set; }
        public Guid? CalculationXajParameterID { get; set; }
        public Guid? CalculationXajWatershedID { get; set; }
        public Guid? CalculationXajBasinPAndEID { get; set; }
        public Guid? CalculationXajRainfallID { get; set; }
        public Guid? CalculationXajEvaporateID { get; set; }
        public double Dt { get; set; }
    }
}

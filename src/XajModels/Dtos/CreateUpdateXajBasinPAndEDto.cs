/*
 * Create or update input for a station weight row. It has the same fields as XajBasinPAndEDto but
 * no Id.
 */
using System;

namespace Sylavex.EngineeringService.XajModels.Dtos
{
    public class CreateUpdateXajBasinPAndEDto
    {
        public Guid? CalculationID { get; set; }
        public bool FlagRainfall { get; set; }
        public string BasinName { get; set; }
        public string PeWaterObjectCode { get; set; }
        public string RsWaterObjectCode { get; set; }
        public double Rate { get; set; }
    }
}

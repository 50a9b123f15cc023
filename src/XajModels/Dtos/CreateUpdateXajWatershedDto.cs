/*
 * Create or update input for a watershed record. It holds the scalar fields only; the area and
 * weight arrays and the PW/EW series of XajWatershedDto are left out.
 */
using System;

namespace Sylavex.EngineeringService.XajModels.Dtos
{
    public class CreateUpdateXajWatershedDto
    {
        public Guid? CalculationID { get; set; }
        public Guid? Pid { get; set; }
        public string Name { get; set; }
        public double Area { get; set; }
        public string WaterObjectCode { get; set; }
        public int NumRainfallStation { get; set; }
        public int NumEvaporationStation { get; set; }
        public int NumSubWatershed { get; set; }
    }
}

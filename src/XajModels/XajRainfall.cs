using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.XajModels
{
    /// <summary>
    /// One station's rainfall P (mm) in the step starting at Dt (h).
    /// </summary>
    public class XajRainfall : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public string WaterObjectCode { get; set; }
        public double Dt { get; set; }
        public double P { get; set; }
    }
}

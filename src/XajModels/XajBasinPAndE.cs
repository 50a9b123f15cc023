using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.XajModels
{
    /// <summary>
    /// Weight of a rainfall (FlagRainfall) or evaporation station in a sub-watershed.
    /// </summary>
    public class XajBasinPAndE : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public bool FlagRainfall { get; set; }
        public string BasinName { get; set; }
        public string PeWaterObjectCode { get; set; }
        public string RsWaterObjectCode { get; set; }
        public double Rate { get; set; }
    }
}

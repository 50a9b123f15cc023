using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.XajModels
{
    /// <summary>
    /// Xinanjiang parameters: depths in mm, KE in h, the rest dimensionless.
    /// </summary>
    public class XajParameter : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        // Evaporation: KC ratio to pan, UM/LM upper/lower tension capacity, C deep-layer coefficient
        public double KC { get; set; }
        public double UM { get; set; }
        public double LM { get; set; }
        public double C { get; set; }
        // Runoff: WM areal tension capacity, B curve exponent, IM impervious fraction
        public double WM { get; set; }
        public double B { get; set; }
        public double IM { get; set; }
        // Free water: SM capacity, EX curve exponent, KG/KI outflow to groundwater/interflow
        public double SM { get; set; }
        public double EX { get; set; }
        public double KG { get; set; }
        public double KI { get; set; }
        // Routing: CS/CI/CG reservoir recessions, CR river network lag, KE/XE Muskingum
        public double CS { get; set; }
        public double CI { get; set; }
        public double CG { get; set; }
        public double CR { get; set; }
        public double KE { get; set; }
        public double XE { get; set; }
    }
}

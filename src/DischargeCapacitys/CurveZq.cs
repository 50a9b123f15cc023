using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.DischargeCapacitys
{
    public class CurveZq : Entity<Guid>
    {
        public Guid? CalculationID { get; set; }
        /// <summary>
        /// 水位 m
        /// </summary>
        public double Z { get; set; }
        /// <summary>
        /// 流量 m³/s
        /// </summary>
        public double Q { get; set; }
    }
}

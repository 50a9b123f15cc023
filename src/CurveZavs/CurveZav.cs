using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.CurveZavs
{
    public class CurveZav : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        /// <summary>
        /// 水位 m
        /// </summary>
        public double Z { get; set; }
        /// <summary>
        /// 库容 万m³
        /// </summary>
        public double V { get; set; }
    }
}

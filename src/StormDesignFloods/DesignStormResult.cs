/*
 * Persisted design-storm statistics for one calculation: the 24 h mean storm depth, its variation
 * coefficient and Cs/Cv ratio, which StormDesignFlood.QmListSub copies into every return-period
 * peak calculation.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.StormDesignFloods
{
    public class DesignStormResult : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        /// <summary>
        /// 24小时平均暴雨量 mm
        /// </summary>
        public double H24Average { get; set; }
        /// <summary>
        /// 变差系数
        /// </summary>
        public double Cv24h { get; set; }
        /// <summary>
        /// Cs/Cv
        /// </summary>
        public double Kcs24h { get; set; }
    }
}

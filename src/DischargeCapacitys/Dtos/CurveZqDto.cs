using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.DischargeCapacitys.Dtos
{
    public class CurveZqDto : EntityDto<Guid>
    {
        /// <summary>
        /// Guid.Empty until saved: a scheme's save stores a list whose first row has none yet
        /// </summary>
        public Guid? CalculationID { get; set; } = Guid.Empty;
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

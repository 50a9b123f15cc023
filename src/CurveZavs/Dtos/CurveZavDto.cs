using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.CurveZavs.Dtos
{
    public class CurveZavDto : EntityDto<Guid>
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
        /// 库容 万m³
        /// </summary>
        public double V { get; set; }
    }
}

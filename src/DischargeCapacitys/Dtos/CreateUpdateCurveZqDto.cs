using System;

namespace Sylavex.EngineeringService.DischargeCapacitys.Dtos
{
    public class CreateUpdateCurveZqDto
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

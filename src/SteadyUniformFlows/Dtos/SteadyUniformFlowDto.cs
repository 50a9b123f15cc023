/*
 * Read-side view of a steady uniform flow record: the entity's inputs, the linked CalculationDto,
 * and the values SufSub fills in (H0, A, X, R, V, Hc, Fr). The Guid Id comes from the ABP
 * EntityDto base.
 */
using System;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.SteadyUniformFlows.Dtos
{
    public class SteadyUniformFlowDto : EntityDto<Guid>
    {
        public CalculationDto Calculation { get; set; }
        public Guid? CalculationID { get; set; }
        public double Q { get; set; }
        public double B { get; set; }
        public double M { get; set; }
        public double N { get; set; }
        public double I { get; set; }
        public double H0 { get; set; }
        public double A { get; set; }
        public double X { get; set; }
        public double R { get; set; }
        public double V { get; set; }
        public double Hc { get; set; }
        public double Fr { get; set; }
    }
}

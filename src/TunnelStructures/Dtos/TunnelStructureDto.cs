/*
 * Read-side view of a tunnel lining record: the inputs, the linked calculation, and the results
 * TunnelStructure.Cal writes, namely the coefficient A, the stress SigmaTheta, the crack flag and
 * the steel area.
 */
using System;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.TunnelStructures.Dtos
{
    public class TunnelStructureDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public CalculationDto Calculation { get; set; }
        public double InnerRadius { get; set; }
        public double Thickness { get; set; }
        public double InternalPressure { get; set; }
        public double Ec { get; set; }
        public double Mu { get; set; }
        public double K0 { get; set; }
        public double Ft { get; set; }
        public double Fy { get; set; }
        public double K { get; set; }
        public double A { get; set; }
        public double SigmaTheta { get; set; }
        public bool FlagCrack { get; set; }
        public double SteelArea { get; set; }
    }
}

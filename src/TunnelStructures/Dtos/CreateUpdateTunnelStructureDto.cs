/*
 * Create/update input for a pressure-tunnel lining check: the geometry, pressure and material
 * values TunnelStructure.Cal reads, without the A, SigmaTheta, FlagCrack and SteelArea results it
 * computes.
 */
using System;

namespace Sylavex.EngineeringService.TunnelStructures.Dtos
{
    public class CreateUpdateTunnelStructureDto
    {
        public Guid? CalculationID { get; set; }
        public double InnerRadius { get; set; }
        public double Thickness { get; set; }
        public double InternalPressure { get; set; }
        public double Ec { get; set; }
        public double Mu { get; set; }
        public double K0 { get; set; }
        public double Ft { get; set; }
        public double Fy { get; set; }
        public double K { get; set; }
    }
}

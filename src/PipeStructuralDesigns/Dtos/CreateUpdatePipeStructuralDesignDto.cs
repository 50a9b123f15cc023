/*
 * Input for creating or updating a buried pipe check: diameter, wall thickness, cover depth, soil
 * unit weight, Cd (the factor on the earth load), internal pressure and tensile strength.
 */
using System;

namespace Sylavex.EngineeringService.PipeStructuralDesigns.Dtos
{
    public class CreateUpdatePipeStructuralDesignDto
    {
        public Guid? CalculationID { get; set; }
        public double D { get; set; }
        public double Thickness { get; set; }
        public double CoverDepth { get; set; }
        public double SoilUnitWeight { get; set; }
        public double Cd { get; set; }
        public double InternalPressure { get; set; }
        public double TensileStrength { get; set; }
    }
}

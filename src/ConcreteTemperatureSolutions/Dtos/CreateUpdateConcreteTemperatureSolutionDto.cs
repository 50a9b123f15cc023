/*
 * Client input for a concrete temperature case: the owning calculation id and the ten values
 * CtsSub reads, with none of its outputs, which are derived when the case is computed.
 */
using System;

namespace Sylavex.EngineeringService.ConcreteTemperatureSolutions.Dtos
{
    public class CreateUpdateConcreteTemperatureSolutionDto
    {
        public Guid? CalculationID { get; set; }
        public double CementContent { get; set; }
        public double HydrationHeat { get; set; }
        public double SpecificHeat { get; set; }
        public double Density { get; set; }
        public double HeatRatio { get; set; }
        public double PlacingTemperature { get; set; }
        public double AirTemperature { get; set; }
        public double StableTemperature { get; set; }
        public double BlockLength { get; set; }
        public double AllowableInnerOuter { get; set; }
    }
}

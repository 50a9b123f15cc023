/*
 * Sends a concrete temperature case to clients: the Id, the owning calculation id with its nested
 * CalculationDto, the ten inputs CtsSub reads and the eight results it writes, ending with FlagOk.
 */
using System;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.ConcreteTemperatureSolutions.Dtos
{
    public class ConcreteTemperatureSolutionDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        /// <summary>
        /// The entity stores only CalculationID, so this nested record has no counterpart there and
        /// CtsSub does not fill it.
        /// </summary>
        public CalculationDto Calculation { get; set; }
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
        public double AdiabaticRise { get; set; }
        public double TemperatureRise { get; set; }
        public double MaxTemperature { get; set; }
        public double FoundationDifference { get; set; }
        public double AllowableFoundation { get; set; }
        public double InnerOuterDifference { get; set; }
        public double MaxPlacingTemperature { get; set; }
        public bool FlagOk { get; set; }
    }
}

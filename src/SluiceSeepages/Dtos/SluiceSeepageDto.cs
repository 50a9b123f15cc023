/*
 * Seepage record returned to clients, with its inputs and the optional Calculation. Its results
 * mirror SluiceSeepage: head difference, weighted creep length, required length and average
 * gradient. FlagOk is true when the weighted length reaches the required one.
 */
using System;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.SluiceSeepages.Dtos
{
    public class SluiceSeepageDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public CalculationDto Calculation { get; set; }
        public double UpstreamLevel { get; set; }
        public double DownstreamLevel { get; set; }
        public double HorizontalLength { get; set; }
        public double VerticalLength { get; set; }
        public double CreepCoefficient { get; set; }
        public double DeltaH { get; set; }
        public double WeightedLength { get; set; }
        public double RequiredLength { get; set; }
        public double AverageGradient { get; set; }
        public bool FlagOk { get; set; }
    }
}

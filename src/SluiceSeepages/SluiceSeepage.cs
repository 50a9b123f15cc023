/*
 * Applies a weighted creep check. ScSub recomputes every result from the inputs in one call and
 * marks the structure OK when the weighted path is at least the coefficient times the head
 * difference.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.SluiceSeepages
{
    // 水闸渗流计算: Lane's weighted creep
    public class SluiceSeepage : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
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

        public void ScSub()
        {
            DeltaH = UpstreamLevel - DownstreamLevel;
            // The horizontal path counts one third; for example, 6 m vertical and 24 m horizontal
            // weigh 14 m.
            WeightedLength = VerticalLength + HorizontalLength / 3;
            RequiredLength = CreepCoefficient * DeltaH;
            // A zero or negative weighted length reports a gradient of 0 instead of dividing by
            // it.
            AverageGradient = WeightedLength > 0 ? DeltaH / WeightedLength : 0;
            FlagOk = WeightedLength >= RequiredLength;
        }
    }
}

/*
 * Input for a seepage creep check: upstream and downstream levels, horizontal and vertical creep
 * path lengths, and the creep coefficient.
 */
using System;

namespace Sylavex.EngineeringService.SluiceSeepages.Dtos
{
    public class CreateUpdateSluiceSeepageDto
    {
        public Guid? CalculationID { get; set; }
        public double UpstreamLevel { get; set; }
        public double DownstreamLevel { get; set; }
        public double HorizontalLength { get; set; }
        public double VerticalLength { get; set; }
        public double CreepCoefficient { get; set; }
    }
}

/*
 * Create/update input for StormDesignFlood: catchment values F, L and J, the peak-method flag, the
 * storm settings read by the design-storm step, and the Nash parameters. Region defaults to
 * Western when a client omits it.
 */
using Sylavex.EngineeringService.Commons;
using System;

namespace Sylavex.EngineeringService.StormDesignFloods.Dtos
{
    public class CreateUpdateStormDesignFloodDto
    {
        public Guid? CalculationID { get; set; }
        public Guid? CalculationDesignStormResultID { get; set; }
        public double F { get; set; }
        public double L { get; set; }
        public double J { get; set; }
        public bool FlagC1Method { get; set; }
        public SzRainfallIntensity.TypeRegion Region { get; set; } = SzRainfallIntensity.TypeRegion.Western;
        public int ReturnPeriod { get; set; }
        public double Duration { get; set; }
        public double TimeStep { get; set; }
        public double PeakRatio { get; set; }
        public double RunoffCoefficient { get; set; }
        public double NashN { get; set; }
        public double NashK { get; set; }
    }
}

/*
 * Client input for a dam crest case: the calculation id, the grade, the three still water levels
 * and the wind–wave parameters, with no results.
 */
using System;

namespace Sylavex.EngineeringService.EarthRockDamCrestElevations.Dtos
{
    public class CreateUpdateEarthRockDamCrestElevationDto
    {
        public Guid? CalculationID { get; set; }
        public int Grade { get; set; }
        public double NormalLevel { get; set; }
        public double DesignFloodLevel { get; set; }
        public double CheckFloodLevel { get; set; }
        public ErDamWave Wave { get; set; }
    }
}

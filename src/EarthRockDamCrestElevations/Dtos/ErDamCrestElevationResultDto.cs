/*
 * Output row for one water-level condition, mirroring the entity's result row; CrestElevation adds
 * run-up, wind setup and margin A to the still level.
 */
namespace Sylavex.EngineeringService.EarthRockDamCrestElevations.Dtos
{
    public class ErDamCrestElevationResultDto
    {
        public string Condition { get; set; }
        public double StillWaterLevel { get; set; }
        public double WaveHeight { get; set; }
        public double WaveLength { get; set; }
        public double RunUp { get; set; }
        public double WindSetup { get; set; }
        public double SafetyA { get; set; }
        public double CrestElevation { get; set; }
    }
}

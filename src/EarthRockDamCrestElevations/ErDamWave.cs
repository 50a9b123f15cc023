namespace Sylavex.EngineeringService.EarthRockDamCrestElevations
{
    // Wind and wave parameters, shared by entity and DTOs: wind speeds m/s, Fetch and AverageDepth m,
    // SlopeM the upstream slope m, Roughness Kδ, WindAngle β (deg), Kp the run-up frequency factor.
    public class ErDamWave
    {
        public double WindSpeed { get; set; }
        public double WindSpeedDesign { get; set; }
        public double Fetch { get; set; }
        public double AverageDepth { get; set; }
        public double SlopeM { get; set; }
        public double Roughness { get; set; }
        public double WindAngle { get; set; }
        public double Kp { get; set; }
    }
}

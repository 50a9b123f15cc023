namespace Sylavex.EngineeringService.StormDesignFloods
{
    /// <summary>
    /// 设计洪峰: one return period's frequency factor, 24 h design rain (mm) and peak (m³/s)
    /// </summary>
    public class DesignFloodResult
    {
        public int ReturnPeriod { get; set; }
        public double Kp { get; set; }
        public double H24p { get; set; }
        public double Qm { get; set; }
    }
}

/*
 * Transfer copy of DesignFloodResult: one return period's Kp, H24p and peak Qm.
 */
namespace Sylavex.EngineeringService.StormDesignFloods.Dtos
{
    public class DesignFloodResultDto
    {
        public int ReturnPeriod { get; set; }
        public double Kp { get; set; }
        public double H24p { get; set; }
        public double Qm { get; set; }
    }
}

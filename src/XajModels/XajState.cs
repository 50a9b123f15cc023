namespace Sylavex.EngineeringService.XajModels
{
    /// <summary>
    /// One unit's storages (mm) and flows (m3/s) between steps; Dt in h.
    /// </summary>
    public class XajState
    {
        public double Dt { get; set; }
        // Tension water of the upper, lower and deep layers
        public double WU { get; set; }
        public double WL { get; set; }
        public double WD { get; set; }
        // Free water storage and the runoff-producing area fraction it sits on
        public double S { get; set; }
        public double FR { get; set; }
        // Outflows of the surface, interflow and groundwater reservoirs, the river network and the outlet reach
        public double QS { get; set; }
        public double QI { get; set; }
        public double QG { get; set; }
        public double QR { get; set; }
        public double QM { get; set; }

        public XajState Clone()
        {
            return (XajState)MemberwiseClone();
        }
    }
}

namespace Sylavex.EngineeringService.PipeStructuralDesigns
{
    // one load case of PsdSub: Moment kN·m/m, AxialForce kN/m, Stress MPa
    public class PipeStructuralDesignResult
    {
        public string LoadCase { get; set; }
        public double Moment { get; set; }
        public double AxialForce { get; set; }
        public double Stress { get; set; }
    }
}

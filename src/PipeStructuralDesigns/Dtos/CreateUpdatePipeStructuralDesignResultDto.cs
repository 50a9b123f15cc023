/*
 * Input shape for one load-case row: the case name plus its moment, axial force and stress.
 */
namespace Sylavex.EngineeringService.PipeStructuralDesigns.Dtos
{
    public class CreateUpdatePipeStructuralDesignResultDto
    {
        public string LoadCase { get; set; }
        public double Moment { get; set; }
        public double AxialForce { get; set; }
        public double Stress { get; set; }
    }
}

namespace Sylavex.EngineeringService.ElasticFoundationBeams;

// A load on the beam, shared by entity and DTOs. Type 0: force Value (kN, downward) at X;
// 1: moment Value (kN·m, clockwise) at X; 2: uniform Value (kN/m, downward) from X over Length.
public class EfbLoad
{
    public int Type { get; set; }
    public double X { get; set; }
    public double Value { get; set; }
    public double Length { get; set; }
}

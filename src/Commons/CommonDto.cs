/*
 * Carries a single integer Value between client and server.
 */
namespace Sylavex.EngineeringService.Commons
{
    public class CommonDto
    {
        public int Value { get; set; }
    }
}

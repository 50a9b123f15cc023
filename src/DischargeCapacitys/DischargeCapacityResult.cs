namespace Sylavex.EngineeringService.DischargeCapacitys;

// Names only the calculation type of a discharge capacity's saved Z–Q curve.
public class DischargeCapacityResult
{
}

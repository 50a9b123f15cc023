/*
 * Create/update input for a steady uniform flow: the inputs SteadyUniformFlow holds, without the
 * results SufSub computes.
 */
using System;

namespace Sylavex.EngineeringService.SteadyUniformFlows.Dtos
{
    public class CreateUpdateSteadyUniformFlowDto
    {
        public Guid? CalculationID { get; set; }
        public double Q { get; set; }
        public double B { get; set; }
        public double M { get; set; }
        public double N { get; set; }
        public double I { get; set; }
    }
}

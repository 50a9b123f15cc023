/*
 * Input for a gravity retaining wall check: H, the top and bottom widths, wall and soil unit
 * weights, Phi in degrees, surcharge, base friction and allowable bearing; none of the values
 * GrwSub derives are included.
 */
using System;

namespace Sylavex.EngineeringService.GravityRetainingWalls.Dtos
{
    public class CreateUpdateGravityRetainingWallDto
    {
        public Guid? CalculationID { get; set; }
        public double H { get; set; }
        public double TopWidth { get; set; }
        public double BottomWidth { get; set; }
        public double WallUnitWeight { get; set; }
        public double SoilUnitWeight { get; set; }
        public double Phi { get; set; }
        public double Surcharge { get; set; }
        public double Friction { get; set; }
        public double AllowableBearing { get; set; }
    }
}

/*
 * Read shape of a gravity retaining wall: the create/update inputs, the owning Calculation, and
 * the values and pass flags that GrwSub computes on the entity.
 */
using System;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.GravityRetainingWalls.Dtos
{
    public class GravityRetainingWallDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public CalculationDto Calculation { get; set; }
        public double H { get; set; }
        public double TopWidth { get; set; }
        public double BottomWidth { get; set; }
        public double WallUnitWeight { get; set; }
        public double SoilUnitWeight { get; set; }
        public double Phi { get; set; }
        public double Surcharge { get; set; }
        public double Friction { get; set; }
        public double AllowableBearing { get; set; }
        /// <summary>
        /// Ka through SigmaMin mirror GrwSub's derived numbers. The three flags below record
        /// whether the sliding (Kc ≥ 1.3), overturning (K0 ≥ 1.6) and bearing (SigmaMax within
        /// allowable) checks passed.
        /// </summary>
        public double Ka { get; set; }
        public double Ea { get; set; }
        public double W { get; set; }
        public double Kc { get; set; }
        public double K0 { get; set; }
        public double Eccentricity { get; set; }
        public double SigmaMax { get; set; }
        public double SigmaMin { get; set; }
        public bool FlagSliding { get; set; }
        public bool FlagOverturning { get; set; }
        public bool FlagBearing { get; set; }
    }
}

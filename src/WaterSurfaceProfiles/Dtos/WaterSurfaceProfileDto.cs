/*
 * Full read-side view of a water surface profile: the linked calculation, the five input table
 * references, and their rows as lists. RsdList, LpdList, HslList, WscList and FrcList hold section
 * types, bed elevations, layout entries, known levels and discharges. WscdaList holds the computed
 * points and WscrList the level comparisons.
 */
using System;
using System.Collections.Generic;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos
{
    public class WaterSurfaceProfileDto : EntityDto<Guid>
    {
        public CalculationDto Calculation { get; set; }
        public Guid? CalculationID { get; set; }
        public Guid? CalculationRiverSectionDesignID { get; set; }
        public Guid? CalculationLongitudinalProfileDesignID { get; set; }
        public Guid? CalculationHorizontalSectionLayoutID { get; set; }
        public Guid? CalculationWaterSurfaceConditionID { get; set; }
        public Guid? CalculationFloodRountingConditionID { get; set; }
        public List<RiverSectionDesignDto> RsdList { get; set; }
        public List<LongitudinalProfileDesignDto> LpdList { get; set; }
        public List<HorizontalSectionLayoutDto> HslList { get; set; }
        public List<WaterSurfaceConditionDto> WscList { get; set; }
        public List<FloodRountingConditionDto> FrcList { get; set; }
        public List<WaterSurfaceCurveDataArrayDto> WscdaList { get; set; }
        public List<WaterSurfaceCurveResultDto> WscrList { get; set; }
    }
}

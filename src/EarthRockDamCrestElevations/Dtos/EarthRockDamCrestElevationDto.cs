/*
 * Returns a dam crest case: its inputs, the nested calculation, the three condition rows ErDamSub
 * builds (normal level, design flood, check flood) and CrestElevation, the highest of their
 * crests.
 */
using System;
using System.Collections.Generic;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.EarthRockDamCrestElevations.Dtos
{
    public class EarthRockDamCrestElevationDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public CalculationDto Calculation { get; set; }
        public int Grade { get; set; }
        public double NormalLevel { get; set; }
        public double DesignFloodLevel { get; set; }
        public double CheckFloodLevel { get; set; }
        public ErDamWave Wave { get; set; }
        public List<ErDamCrestElevationResultDto> ErdcerList { get; set; }
        public double CrestElevation { get; set; }
    }
}

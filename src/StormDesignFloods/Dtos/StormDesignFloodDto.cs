/*
 * Full read-side view of a storm design flood: the stored inputs, the linked calculation and
 * design-storm statistics, and three computed series. QmList mirrors the QmListSub output, with
 * one row per return period. RainfallList and ForecastList mirror the hyetograph and the
 * ForecastSub hydrograph, whose rows carry time in hours, rain in mm and computed inflow. Region
 * defaults to Western.
 */
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using System;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.StormDesignFloods.Dtos
{
    public class StormDesignFloodDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public Guid? CalculationDesignStormResultID { get; set; }
        public CalculationDto Calculation { get; set; }
        public double F { get; set; }
        public double L { get; set; }
        public double J { get; set; }
        public bool FlagC1Method { get; set; }
        public SzRainfallIntensity.TypeRegion Region { get; set; } = SzRainfallIntensity.TypeRegion.Western;
        public int ReturnPeriod { get; set; }
        public double Duration { get; set; }
        public double TimeStep { get; set; }
        public double PeakRatio { get; set; }
        public double RunoffCoefficient { get; set; }
        public double NashN { get; set; }
        public double NashK { get; set; }
        public DesignStormResultDto DesignStormResult { get; set; }
        public List<DesignFloodResultDto> QmList { get; set; }
        public List<StormFloodRountingGraphDto> RainfallList { get; set; }
        public List<StormFloodRountingGraphDto> ForecastList { get; set; }
    }
}

/*
 * One time-step row of a storm hyetograph or hydrograph. ForecastSub sets time in hours, rain in
 * mm and InflowCal, and leaves OutflowCal and WaterLevelCal at zero.
 */
using System;

namespace Sylavex.EngineeringService.StormDesignFloods
{
    public class StormFloodRountingGraph
    {
        /// <summary>
        /// 时间 h
        /// </summary>
        public double TimeDouble { get; set; }
        /// <summary>
        /// 降雨 mm
        /// </summary>
        public double Rainfall { get; set; }
        public double InflowCal { get; set; }
        public double OutflowCal { get; set; }
        public double WaterLevelCal { get; set; }
    }
}

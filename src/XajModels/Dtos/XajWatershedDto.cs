/*
 * Read shape of a watershed or sub-watershed, including the station weight matrices and the
 * computed areal series.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.XajModels.Dtos
{
    public class XajWatershedDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public Guid? Pid { get; set; }
        public string Name { get; set; }
        public double Area { get; set; }
        public string WaterObjectCode { get; set; }
        public int NumRainfallStation { get; set; }
        public int NumEvaporationStation { get; set; }
        public int NumSubWatershed { get; set; }
        public double[] AreaSubWatershedArr { get; set; }
        /// <summary>
        /// XajWatershed.Calculate sums weight × station value along each row. For example, weights
        /// 0.6 and 0.4 on stations with 10 and 20 mm give 14 mm for that sub-watershed.
        /// </summary>
        public double[,] RateRainfallStationArr { get; set; }
        public double[,] RateEvaporationStationArr { get; set; }
        public string[] NameRainfallStationArr { get; set; }
        public string[] NameEvaporationStationArr { get; set; }
        public List<XajWatershedDto> SubWatershedList { get; set; }
        public double[,] PW { get; set; }
        public double[,] EW { get; set; }
    }
}

using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.XajModels
{
    /// <summary>
    /// A watershed (Pid null) or one of its sub-watersheds; areas in km2.
    /// </summary>
    public class XajWatershed : FullAuditedAggregateRoot<Guid>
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
        // Weights: row = sub-watershed, column = station
        public double[,] RateRainfallStationArr { get; set; }
        public double[,] RateEvaporationStationArr { get; set; }
        public string[] NameRainfallStationArr { get; set; }
        public string[] NameEvaporationStationArr { get; set; }
        public List<XajWatershed> SubWatershedList { get; set; }
        // Areal rainfall and evaporation (mm): row = step, column = sub-watershed
        public double[,] PW { get; set; }
        public double[,] EW { get; set; }

        public int GetnW()
        {
            return AreaSubWatershedArr.Length;
        }

        /// <summary>
        /// Weights the station series P and EM (step by station) into each sub-watershed's series.
        /// </summary>
        public void Calculate(int nz, double[,] P, double[,] EM)
        {
            int nW = GetnW();
            PW = new double[nz, nW];
            EW = new double[nz, nW];
            for (int t = 0; t < nz; t++)
            {
                for (int i = 0; i < nW; i++)
                {
                    for (int j = 0; j < RateRainfallStationArr.GetLength(1); j++)
                    {
                        PW[t, i] += RateRainfallStationArr[i, j] * P[t, j];
                    }
                    for (int j = 0; j < RateEvaporationStationArr.GetLength(1); j++)
                    {
                        EW[t, i] += RateEvaporationStationArr[i, j] * EM[t, j];
                    }
                }
            }
        }
    }
}

/*
 * Derives design floods from storm data along two independent paths. QmListSub runs a
 * GdPeakDischarge calculation for each of seven return periods from the catchment inputs and the
 * attached DesignStormResult. ForecastSub takes RainfallList when it has rows, or else an
 * alternating-block storm from DesignStorm, and convolves the net rain with a Nash unit
 * hydrograph. Each method replaces its output list on every call.
 */
using MathNet.Numerics.Distributions;
using Sylavex.EngineeringService.commons;
using Sylavex.EngineeringService.Commons;
using System;
using System.Collections.Generic;
using System.Linq;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.StormDesignFloods
{
    /// <summary>
    /// 暴雨推求洪水: design peaks of the seven return periods and the design flood hydrograph
    /// </summary>
    public class StormDesignFlood : FullAuditedAggregateRoot<Guid>, ICascadedId
    {
        public Guid? CalculationID { get; set; }
        public Guid? CalculationDesignStormResultID { get; set; }
        public string CascadeId { get; set; }
        /// <summary>集雨面积 (km²)</summary>
        public double F { get; set; }
        /// <summary>主河道长 (km)</summary>
        public double L { get; set; }
        /// <summary>平均比降</summary>
        public double J { get; set; }
        public bool FlagC1Method { get; set; }
        public SzRainfallIntensity.TypeRegion Region { get; set; } = SzRainfallIntensity.TypeRegion.Western;
        public int ReturnPeriod { get; set; }
        /// <summary>暴雨历时 (min)</summary>
        public double Duration { get; set; }
        /// <summary>时段长 (min)</summary>
        public double TimeStep { get; set; }
        /// <summary>雨峰位置 (0–1)</summary>
        public double PeakRatio { get; set; }
        public double RunoffCoefficient { get; set; }
        public double NashN { get; set; }
        /// <summary>Nash K (h)</summary>
        public double NashK { get; set; }
        public DesignStormResult DesignStormResult { get; set; }
        public List<DesignFloodResult> QmList { get; set; }
        public List<StormFloodRountingGraph> RainfallList { get; set; }
        public List<StormFloodRountingGraph> ForecastList { get; set; }

        public void QmListSub()
        {
            QmList = new List<DesignFloodResult>();
            // Without storm statistics, QmList is left empty rather than null.
            if (DesignStormResult == null)
                return;
            foreach (var rp in new[] { 2, 5, 10, 20, 50, 100, 200 })
            {
                var gd = new GdPeakDischarge
                {
                    F = F, L = L, J = J, FlagC1Method = FlagC1Method, ReturnPeriod = rp,
                    H24Average = DesignStormResult.H24Average, Cv24h = DesignStormResult.Cv24h, Kcs24h = DesignStormResult.Kcs24h
                };
                // P3kp runs before GdPeakDischargeCal, and Kp and H24p are read from gd after both
                // calls.
                gd.P3kp();
                var qm = gd.GdPeakDischargeCal();
                QmList.Add(new DesignFloodResult { ReturnPeriod = rp, Kp = gd.Kp, H24p = gd.H24p, Qm = qm });
            }
        }

        /// <summary>
        /// Flood hydrograph: net rain RunoffCoefficient·P through the Nash unit hydrograph,
        /// Q_i = Σ R_k·u_(i−k)·F/(3.6·Δ[h]), run on until the unit hydrograph has passed (S > 0.99).
        /// </summary>
        public List<StormFloodRountingGraph> ForecastSub()
        {
            if (TimeStep <= 0)
            {
                throw new ArgumentException("参数时段 TimeStep 的值必须大于 0", "TimeStep");
            }
            var dh = TimeStep / 60;
            // A non-empty RainfallList overrides Duration, PeakRatio, Region and ReturnPeriod,
            // which only DesignStorm reads.
            var rain = RainfallList != null && RainfallList.Count > 0 ? RainfallList.Select(x => x.Rainfall).ToArray() : DesignStorm();
            // MathNet's Gamma takes shape and rate, so rate 1/NashK gives scale NashK hours, and
            // its CDF is the Nash S-curve.
            var gamma = new Gamma(NashN, 1 / NashK);
            var u = new List<double>();
            // Each ordinate is the S-curve increment over one step. Example: NashN = 1, NashK = 1
            // h and dh = 1 h give 0.632, 0.233, 0.086, 0.032 and 0.012, then S(5) ≈ 0.993 ends the
            // loop.
            for (var m = 0; gamma.CumulativeDistribution(m * dh) <= 0.99; m++)
                u.Add(gamma.CumulativeDistribution((m + 1) * dh) - gamma.CumulativeDistribution(m * dh));
            ForecastList = new List<StormFloodRountingGraph>();
            // Full discrete convolution: n rain steps and u ordinates give n + u − 1 rows, and the
            // k bounds keep both rain[k] and u[i − k] in range.
            for (var i = 0; i < rain.Length + u.Count - 1; i++)
            {
                double r = 0;
                for (var k = Math.Max(0, i - u.Count + 1); k <= Math.Min(i, rain.Length - 1); k++)
                    r += RunoffCoefficient * rain[k] * u[i - k];
                // One mm of net rain on one km² is 1000 m³, and spread over dh hours that is
                // 1000/(3600·dh) m³/s, hence the factor F/(3.6·dh).
                ForecastList.Add(new StormFloodRountingGraph { TimeDouble = dh * i, Rainfall = i < rain.Length ? rain[i] : 0, InflowCal = r * F / (3.6 * dh) });
            }
            return ForecastList;
        }

        // alternating-block design storm from the Shenzhen depth–duration formula
        private double[] DesignStorm()
        {
            var sz = new SzRainfallIntensity();
            // n must round to at least 1: with n = 0, Math.Clamp below gets max −1 under min 0 and
            // throws.
            var n = (int)Math.Round(Duration / TimeStep);
            // Each block is the depth added in step k of the cumulative depth–duration curve,
            // sorted largest first.
            var blocks = Enumerable.Range(1, n)
                .Select(k => sz.RainfallCal(k * TimeStep, ReturnPeriod, Region) - sz.RainfallCal((k - 1) * TimeStep, ReturnPeriod, Region))
                .OrderByDescending(x => x).ToArray();
            var rain = new double[n];
            int after = Math.Clamp((int)Math.Round(PeakRatio * n), 0, n - 1), before = after;
            rain[after] = blocks[0];
            // Example: n = 5 and PeakRatio = 0.4 put the peak at index 2, then the blocks fill 3,
            // 1, 4 and 0, giving [b4, b2, b0, b1, b3].
            for (var j = 1; j < n; j++)
            {
                // after the peak on odd turns, before it on even ones; a full side yields to the other
                var toAfter = (j % 2 == 1 && after + 1 < n) || before == 0;
                rain[toAfter ? ++after : --before] = blocks[j];
            }
            return rain;
        }
    }
}

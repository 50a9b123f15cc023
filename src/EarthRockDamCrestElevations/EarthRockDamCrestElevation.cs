/*
 * Builds one result row per water-level condition and keeps the highest crest. The normal level
 * uses the design wind speed and the normal margin, the design flood uses the ordinary wind speed
 * and the normal margin, and the check flood uses the ordinary wind speed and the check margin.
 * Each row derives the wave height, period and length, reads Kw from KwTable, and then computes
 * run-up and wind setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Sylavex.ClassLibrary;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.EarthRockDamCrestElevations
{
    // 土石坝坝顶高程 (SL 274): crest = still water level + run-up + wind setup + margin A
    public class EarthRockDamCrestElevation : FullAuditedAggregateRoot<Guid>
    {
        private const double G = 9.81;
        // Kw against W/√(gHm): row 0 headers, column 0 keys
        private static readonly double[,] KwTable =
        {
            { -1, 1 }, { 1, 1.0 }, { 1.5, 1.02 }, { 2, 1.08 }, { 2.5, 1.16 }, { 3, 1.22 }, { 3.5, 1.25 }, { 4, 1.28 }, { 5, 1.30 },
        };
        // margin A by grade 1, 2, 3, 4–5: normal operation / check flood
        private static readonly double[] ANormal = { 1.5, 1.0, 0.7, 0.5 }, ACheck = { 0.7, 0.5, 0.4, 0.3 };

        public Guid? CalculationID { get; set; }
        public int Grade { get; set; }
        public double NormalLevel { get; set; }
        public double DesignFloodLevel { get; set; }
        public double CheckFloodLevel { get; set; }
        public string WaveStr { get; set; }
        // Stored as JSON in WaveStr ("" = none), so a stored dam computes again.
        public ErDamWave Wave
        {
            // Each read deserializes a new object, so edits to it are kept only if it is assigned
            // back; setting null stores an empty string.
            get => string.IsNullOrEmpty(WaveStr) ? null : JsonSerializer.Deserialize<ErDamWave>(WaveStr);
            set => WaveStr = value == null ? "" : JsonSerializer.Serialize(value);
        }
        public List<ErDamCrestElevationResult> ErdcerList { get; set; }
        public double CrestElevation { get; set; }

        public void ErDamSub()
        {
            // Wave is read once here. With no wave data it is null, so it must be set before
            // ErDamSub runs.
            var w = Wave;
            // A grade of 5 or more maps to index 3, the 4–5 entry, and a grade of 0 or less maps
            // to grade 1.
            int i = Math.Clamp(Grade, 1, 4) - 1;
            ErdcerList = new List<ErDamCrestElevationResult>
            {
                Row("正常蓄水位", NormalLevel, w.WindSpeedDesign, ANormal[i], w),
                Row("设计洪水位", DesignFloodLevel, w.WindSpeed, ANormal[i], w),
                Row("校核洪水位", CheckFloodLevel, w.WindSpeed, ACheck[i], w),
            };
            CrestElevation = ErdcerList.Max(x => x.CrestElevation);
        }

        private static ErDamCrestElevationResult Row(string condition, double z, double v, double a, ErDamWave w)
        {
            double hd = w.AverageDepth, v2 = v * v;
            // Putian formula for the mean wave height
            double c = 0.13 * Math.Tanh(0.7 * Math.Pow(G * hd / v2, 0.7));
            double hm = c * Math.Tanh(0.0018 * Math.Pow(G * w.Fetch / v2, 0.45) / c) * v2 / G;
            double tm = 13.9 * Math.Sqrt(hm / G);
            // With hm = 1 m, tm ≈ 4.44 s and lm ≈ 30.8 m.
            double lm = G * tm * tm / (2 * Math.PI);
            double kw = SylavexClassLibrary.LinearInterPolation(KwTable, v / Math.Sqrt(G * hd), 1);
            double r = w.Kp * w.Roughness * kw * Math.Sqrt(hm * lm) / Math.Sqrt(1 + w.SlopeM * w.SlopeM);
            // The wind angle is converted from degrees to radians. For example, v = 20, Fetch 2000
            // and hd 10 with a head-on wind give 3.6e-6·400·2000/196.2 ≈ 0.015 m.
            double e = 3.6e-6 * v2 * w.Fetch * Math.Cos(w.WindAngle * Math.PI / 180) / (2 * G * hd);
            return new ErDamCrestElevationResult
            {
                Condition = condition,
                StillWaterLevel = z,
                WaveHeight = hm,
                WaveLength = lm,
                RunUp = r,
                WindSetup = e,
                SafetyA = a,
                CrestElevation = z + r + e + a,
            };
        }
    }
}

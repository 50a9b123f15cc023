/*
 * Computes storm intensity as A/(t + B)^N for a duration in minutes, a return period and a region,
 * and derives rainfall depth from that intensity. The region enum values are used directly as
 * column offsets into the two coefficient tables. For a tabulated period, N, B and A are read
 * straight from pnbaTable1. For any other period, each of them is rebuilt from three fitted
 * coefficients in nbaTable through a logarithmic function of the period and stored in the N, B and
 * A properties. The parameterless overloads and the QIntensity and Rainfall properties read T,
 * ReturnPeriod and Region and recompute on every call.
 */
using Sylavex.ClassLibrary;
using System;
using System.Linq;

namespace Sylavex.EngineeringService.Commons
{
    /// <summary>
    /// 计算暴雨量和暴雨强度
    /// </summary>
    public class SzRainfallIntensity
    {
        /// <summary>
        /// 水系
        /// </summary>
        public enum TypeBasin : short
        {
            Maozhouhe = 10,
            Zhujiankou = 11,
            Guanlanhe = 12,

            Shenzhenwan = 20,
            Shenzhenhe = 21,
            Longganghe = 22,

            Pingshanhe = 30,
            Dapengwan = 31,
            Dayawan = 32,
            Shenshan = 40

        }

        /// <summary>
        /// 计算暴雨量和暴雨强度，指定计算参数1
        /// </summary>
        /// <param name="t">历时，分钟</param>
        /// <param name="returnPeriod">重现期</param>
        public double IntensityCal(double t, int returnPeriod = 1, TypeRegion region = TypeRegion.Western)
        {
            int[] regionLst = { (short)TypeRegion.Western, 
                (short)TypeRegion.Central, 
                (short)TypeRegion.Eastern, 
                (short)TypeRegion.Shenshan};
            // An enum property defaults to 0, which is not a listed region, so the parameterless
            // overloads throw unless Region has been set.
            if (Array.IndexOf(regionLst, (short)region) == -1)
            {
                throw new ArgumentException(
                    "参数区域 region 的值必须是以下之一: " + string.Join(", ", regionLst),
                    "region");
            }

            // Any period outside this list, including 0 or a negative value, falls into the fitted
            // branch.
            int[] rpLst = { 1, 2, 3, 5, 10, 20, 30, 50, 100};
            if (Array.IndexOf(rpLst, returnPeriod) == -1)
            {
                int col = 0;
                if (returnPeriod >= 10) col = 5;
                // For a return period not in the table, the nine coefficients are looked up by row
                // key 11..33 in nbaTable at column region+col, so Western with a period of 10 or
                // more reads column 15 and otherwise column 10; the split at 10 years is the one
                // the sign of the log term below uses.
                double bNbaTable11 = SylavexClassLibrary.LinearInterPolation(nbaTable, 11, ((short)region + col));
                double bNbaTable12 = SylavexClassLibrary.LinearInterPolation(nbaTable, 12, ((short)region + col));
                double bNbaTable13 = SylavexClassLibrary.LinearInterPolation(nbaTable, 13, ((short)region + col));
                double bNbaTable21 = SylavexClassLibrary.LinearInterPolation(nbaTable, 21, ((short)region + col));
                double bNbaTable22 = SylavexClassLibrary.LinearInterPolation(nbaTable, 22, ((short)region + col));
                double bNbaTable23 = SylavexClassLibrary.LinearInterPolation(nbaTable, 23, ((short)region + col));
                double bNbaTable31 = SylavexClassLibrary.LinearInterPolation(nbaTable, 31, ((short)region + col));
                double bNbaTable32 = SylavexClassLibrary.LinearInterPolation(nbaTable, 32, ((short)region + col));
                double bNbaTable33 = SylavexClassLibrary.LinearInterPolation(nbaTable, 33, ((short)region + col));
                
                // For example, Western at 15 years gives N = 0.848 − 0.068·ln(15 − 3.422) ≈ 0.682.
                N = NbaFunction(returnPeriod, bNbaTable11, bNbaTable12, bNbaTable13);
                
                bool plus = false;  //x1 - x2*LOG(P-x3)或 x1 + x2*LOG(P-x3)
                // The N coefficients always use the minus form; the sign chosen here applies to
                // both B and A.
                if ((region == TypeRegion.Central && returnPeriod < 10)
                    || (region == TypeRegion.Eastern && returnPeriod >= 10)
                    || (region == TypeRegion.Shenshan && returnPeriod >= 10))
                    plus = true;
                B = NbaFunction(returnPeriod, bNbaTable21, bNbaTable22, bNbaTable23, plus);
                // Continuing the example, B = 30.239 − 3.067·ln(10.473) ≈ 23.0 and A = (42.13 −
                // 4.684·ln(8.263))·167 ≈ 5384, between the tabulated 10-year and 20-year values.
                A = NbaFunction(returnPeriod, bNbaTable31, bNbaTable32, bNbaTable33, plus) * 167;
                // Only this branch writes N, B and A, so after a tabulated call those properties
                // still hold values from an earlier call.
                return A / Math.Pow((t + B), N);
            }
            else 
            {
                // pnbaTable1 rows are keyed by tabulated period; for region code r, columns r+1,
                // r+2 and r+3 hold N, B and A.
                double N1 = SylavexClassLibrary.LinearInterPolation(pnbaTable1, 
                    returnPeriod, 
                    (short)region + 1);
                double B1 = SylavexClassLibrary.LinearInterPolation(pnbaTable1,
                    returnPeriod,
                    (short)region + 2);
                double A1 = SylavexClassLibrary.LinearInterPolation(pnbaTable1, 
                    returnPeriod, 
                    (short)region + 3);

                // For example, Western at 10 years for 60 minutes gives 6110.53 / (60 +
                // 25.026)^0.72 ≈ 6110.53 / 24.51 ≈ 249.3.
                return A1 / Math.Pow((t + B1), N1);
            }     
        }

        /// <summary>
        /// Math.Log returns NaN for a negative argument and negative infinity at zero, so p must
        /// exceed x3. Every x3 in the below-10 columns is under 1, and every x3 in the 10-and-over
        /// columns is at most 7.842.
        /// </summary>
        private double NbaFunction(double p, double x1, double x2, double x3, bool flagPlus = false)
        {
            if (flagPlus)
            {
                return x1 + x2 * Math.Log(p - x3);
            }
            else
            {
                return x1 - x2 * Math.Log(p - x3);
            }
        }

        /// <summary>
        /// 计算暴雨量和暴雨强度，使用属性设定的参数
        /// </summary>
        public double IntensityCal()
        {
            // Each call recomputes from the properties and, for untabulated periods, rewrites N, B
            // and A.
            return IntensityCal(T, ReturnPeriod, Region);
        }
        public double QIntensity
        {
            get
            {
                // Nothing is cached, so each read has the same side effects on N, B and A as
                // IntensityCal().
                return IntensityCal();
            }
        }

        /// <summary>
        /// 计算暴雨量和暴雨强度，指定计算参数2
        /// </summary>
        /// <param name="t">历时，分钟</param>
        /// <param name="returnPeriod">重现期</param>
        public double RainfallCal(double t, int returnPeriod = 1, TypeRegion region = TypeRegion.Western)
        {
            double intensity = IntensityCal(t, returnPeriod, region);
            // Dividing by 167 gives a rate per minute, which is then multiplied by the duration;
            // for the 249.3 example this is 1.493 × 60 ≈ 89.6.
            return intensity / 167 * t;
        }

        /// <summary>
        /// 计算暴雨量和暴雨量，使用属性设定的参数
        /// </summary>
        public double RainfallCal()
        {
            // The same defaults apply as in IntensityCal(), so Region must be set before calling.
            return RainfallCal(T, ReturnPeriod, Region);

        }

        public double Rainfall
        {
            get
            {
                return RainfallCal();
            }
        }

        public double N { get; set; }
        public double B { get; set; }
        public double A { get; set; }
        /// <summary>
        /// 历时，分钟
        /// </summary>
        public double T { get; set; }
        //预置系数A1值表, A1 * 167 = A1
        double[,] pnbaTable1 = new double[,]{ 
            { -1, 11, 12, 13, 21, 22, 23, 31, 32, 33, 41, 42, 43 },
            { 1, 1.016, 33.494, 12140.566, 0.794, 16.306, 3785.222, 0.717, 16.631, 3246.647, 0.718, 13.475, 2799.421 }, 
            { 2, 0.926, 30.983, 10533.525, 0.77, 18.446, 4728.605, 0.622, 12.325, 2531.052, 0.653, 12.223, 2630.083 }, 
            { 3, 0.879, 30.189, 9728.251, 0.757, 19.65, 5062.939, 0.581, 10.799, 2277.546, 0.62, 11.704, 2537.064 }, 
            { 5, 0.821, 29.351, 8777.687, 0.741, 21.14, 5422.49, 0.534, 9.157, 2004.835, 0.58, 11.126, 2423.337 }, 
            { 10, 0.72, 25.026, 6110.53, 0.703, 21.591, 5226.599, 0.5, 8.513, 1995.149, 0.561, 11.424, 2599.188 }, 
            { 20, 0.657, 21.838, 5013.674, 0.662, 20.613, 4760.335, 0.485, 8.829, 2096.685, 0.572, 12.94, 3120.729 }, 
            { 30, 0.625, 20.309, 4574.13, 0.643, 20.2, 4573.629, 0.478, 8.939, 2155.803, 0.576, 13.466, 3407.635 }, 
            { 50, 0.587, 18.532, 4088.828, 0.621, 19.736, 4367.217, 0.472, 9.057, 2230.285, 0.58, 14.03, 3759.003 }, 
            { 100, 0.537, 16.257, 3487.962, 0.594, 19.158, 4111.874, 0.463, 9.2, 2331.153, 0.586, 14.716, 4225.768 } 
        };
        //预置权衡系数表
        double[,] nbaTable = new double[,]{ 
            { -1, 10, 15, 20, 25, 30, 35, 40, 45 }, 
            { 11, 0.986, 0.848, 0.786, 0.762, 0.65, 0.513, 0.691, 0.554 }, 
            { 12, 0.106, 0.068, 0.029, 0.037, 0.078, 0.011, 0.072, 0.007 }, 
            { 13, 0.247, 3.422, 0.247, 5.08, 0.574, 6.737, 0.312, 7.29 }, 
            { 21, 31.178, 30.239, 16.655, 22.609, 12.853, 8.372, 12.513, 10.749 }, 
            { 22, 1.281, 3.067, 2.828, 0.76, 2.563, 0.183, 0.942, 0.877 }, 
            { 23, 0.836, 4.527, 0.116, 6.185, 0.771, 7.842, 0.64, 7.842 }, 
            { 31, 67.931, 42.13, 27.622, 33.652, 15.682, 9.953, 16.508, 7.27 }, 
            { 32, 10.04, 4.684, 3.362, 1.99, 2.55, 0.87, 1.27, 3.929 }, 
            { 33, 0.378, 6.737, 0.771, 6.737, 0.771, 0.107, 0.182, 1.764 }     
        };


        /// <summary>
        /// 区域
        /// </summary>
        public enum TypeRegion : short
        {
            /// <summary>
            /// These values act as column arithmetic: region + 1 to 3 index pnbaTable1, and region
            /// or region + 5 index nbaTable.
            /// </summary>
            Western = 10,
            Central = 20,
            Eastern = 30,
            Shenshan = 40


        }
        /// <summary>
        /// 区域
        /// </summary>
        public TypeRegion Region { get; set; }

        /// <summary>
        /// 重现期
        /// </summary>
        public int ReturnPeriod { get; set; }

    }
}

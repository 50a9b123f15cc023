/*
 * Computes the design peak discharge of a small catchment from the design 24-hour point rainfall
 * and the area, and optionally from the main channel length and slope, using two empirical
 * formulas whose coefficients come from a return-period table. The parameter overload takes its
 * inputs directly. The parameterless overload reads the F, H24p, L, J and ReturnPeriod properties
 * through C1, C2, Q1 and Q2. H24p is either set directly or derived by P3kp() from H24Average,
 * Cv24h and Kcs24h, so call P3kp() before the parameterless calculation. Both calculation
 * overloads write Q, and the channel formula also writes Theta.
 */
using MathNet.Numerics.Distributions;
using Sylavex.ClassLibrary;
using System;
using System.Linq;

namespace Sylavex.EngineeringService.Commons
{
    /// <summary>
    /// 广东小流域设计暴雨洪水计算
    /// </summary>
    public class GdPeakDischarge
    {
        /// <summary>
        /// Rows are keyed by return period in years, and the header row supplies column keys 1 (C1)
        /// and 2 (C2); for example, 100 years gives C1 0.07 and C2 0.053.
        /// </summary>
        double[,] c1c2Table1 = new double[,] { 
            { -1, 1, 2 }, 
            { 200, 0.072, 0.056 }, 
            { 100, 0.07, 0.053 }, 
            { 50, 0.067, 0.05 }, 
            { 20, 0.064, 0.046 }, 
            { 10, 0.06, 0.044 }, 
            { 5, 0.056, 0.041 }, 
            { 2, 0.05, 0.036 } };
        /// <summary>
        /// 设计洪水计算，指定计算参数
        /// </summary>
        /// <param name="f">集雨面积</param>
        /// <param name="returnPeriod">重现期年</param>
        /// <param name="h24p">设计点暴雨量mm</param>
        /// <param name="l">主河道</param>
        /// <param name="j">平均比降</param>
        /// <param name="flagC1Method">为true时用C1法</param>
        public double GdPeakDischargeCal(double f, int returnPeriod, double h24p, bool flagC1Method = false, double l = 0, double j = 0)
        {
            int[] rpLst = { 2, 5, 10, 20, 50, 100, 200 };
            // Only the seven tabulated periods pass; any other value throws before a coefficient
            // is read.
            if (Array.IndexOf(rpLst, returnPeriod) == -1)
            {
                throw new ArgumentException(
                    "参数重现期 p 的值必须是以下之一: " + string.Join(", ", rpLst),
                    "returnPeriod");
            }

            double C1 = SylavexClassLibrary.LinearInterPolation(c1c2Table1, returnPeriod,1);
            double C2 = SylavexClassLibrary.LinearInterPolation(c1c2Table1, returnPeriod, 2);
            // With f 10, h24p 200 and a period of 100, f^0.84 is about 6.918, so q2 = 0.053 × 200
            // × 6.918 ≈ 73.3.
            double q2 = C2 * h24p * Math.Pow(f, 0.84);
            double q1 = 0;
            // The channel formula needs both length and slope; if either is zero, q1 stays 0, and
            // choosing the C1 method then returns 0 instead of throwing.
            if (l != 0 && j != 0)
            {
                // With l 8 and j 0.001, j^(1/3) is 0.1 and Theta is 80, so Theta^0.15 ≈ 1.93 and
                // q1 = 0.07 × 200 × 6.918 / 1.93 ≈ 50.2.
                Theta = l / Math.Pow(j, 1.0 / 3);
                q1 = C1 * h24p * Math.Pow(f, 0.84) / Math.Pow(Theta, 0.15);
            }
            else {
                q1 = 0;
            }
            

            if (flagC1Method) Q = q1;
            else Q = q2;

            return Q;
        }

        /// <summary>
        /// 设计洪水计算，使用属性设定的参数
        /// </summary>
        public double GdPeakDischargeCal()
        {
            int[] rpLst = { 2, 5, 10, 20, 50, 100, 200 };
            if (Array.IndexOf(rpLst, ReturnPeriod) == -1)
            {
                throw new ArgumentException(
                    "参数重现期 p 的值必须是以下之一: " + string.Join(", ", rpLst),
                    "ReturnPeriod");
            }

            // The result comes from Q1 and Q2, which read the properties instead of parameters,
            // and Q1 also rewrites Theta on each read.
            if (FlagC1Method) Q = Q1;
            else Q = Q2;

            return Q;
            
        }
        
        public double Q1 {
        	get {
        		if (L != 0 && J != 0) {
					Theta = L / Math.Pow(J, 1.0 / 3);
					return C1 * H24p * Math.Pow(F, 0.84) / Math.Pow(Theta, 0.15);
        		} else {
	        		return 0;
    	    	}
        	}
        }
        public double Q2 {
        	get {
				return C2 * H24p * Math.Pow(F, 0.84);
        	}
        }

        public double C1
        {
            get
            {
                return SylavexClassLibrary.LinearInterPolation(c1c2Table1, ReturnPeriod, 1);
            }
        }
        public double C2
        {
            get
            {
                return SylavexClassLibrary.LinearInterPolation(c1c2Table1, ReturnPeriod, 2);
            }
        }

        /// <summary>
        /// 24小时平均暴雨量
        /// </summary>
        public double H24Average { get; set; }
        /// <summary>
        /// 偏差系数
        /// </summary>
        public double Cv24h { get; set; }
        /// <summary>
        /// 偏态系数与偏差系数的比值，一般广东为3.5
        /// </summary>
        public double Kcs24h { get; set; }
        /// <summary>
        /// 偏态系数
        /// </summary>
        public double Cs24h { get { return Kcs24h * Cv24h; } }


        /// <summary>
        /// 重现期分位数
        /// </summary>
        public double Kp { get; set; }
        /// <summary>
        /// 枯季标记
        /// </summary>
        public bool FlagDrySeason { get; set; }

        /// <summary>
        /// 24小时设计点暴雨量
        /// </summary>
        public double H24p { get; set; }

        /// <summary>
        /// 根据知道的相应数据，求重现期的分位数
        /// </summary>
        /// <param name="p"></param>
        /// <param name="cv"></param>
        /// <param name="csMultiple"></param>
        public double P3kp(double p, double cv, double csMultiple)
        {
            // X follows a gamma distribution with shape 4/cs² and rate 1, so its mean and variance
            // are both 4/cs². That makes cs/2·X − 2/cs a variate with mean 0, variance 1 and skew
            // cs, and the result 1 + cv times it is the modulus for exceedance probability p,
            // which is why the quantile is taken at 1 − p. cs must be nonzero, since both alpha
            // and 2/cs divide by it.
            double zeta = 1 - p;
            double cs = cv * csMultiple;
            double alpha = 4 / Math.Pow(cv * csMultiple, 2);
            //伽玛分布创建
            //Alpha即伽玛分布形状参数
            //λ即逆规模参数，也就是速率参数，取1
            int lambda = 1;
            Gamma myGamma = new Gamma(alpha, lambda);

            //输出对应于累积密度的伽玛分位数
            double X = myGamma.InverseCumulativeDistribution(zeta);
            double yp = (cs / 2 * X - 2 / cs) * cv + 1;
            return yp;
        }
        public double P3kp()
        {
            // For example, a ReturnPeriod of 100 gives P 0.01 and a gamma quantile taken at 0.99.
            double P = 1.0 / ReturnPeriod;
            Kp = P3kp(P, Cv24h, Kcs24h);
            H24p = Kp * H24Average;
            return Kp;
        }
        public bool FlagC1Method { get; set; }

        /// <summary>
        /// 面积
        /// </summary>
        public double F { get; set; }
        /// <summary>
        /// 1,2为10,20万km2
        /// </summary>
        public double Funit { get; set; }
        public double Q { get; set; }

        /// <summary>
        /// 主河道长
        /// </summary>
        public double L { get; set; }
        /// <summary>
        /// 平均比降
        /// </summary>
        public double J { get; set; }
        /// <summary>
        /// 参数Θ
        /// </summary>
        public double Theta { get; set; }
        public double Qunit { get; set; }

        /// <summary>
        /// 重现期
        /// </summary>
        public int ReturnPeriod { get; set; }




    }
}

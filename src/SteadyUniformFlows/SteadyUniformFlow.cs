using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.SteadyUniformFlows
{
    /// <summary>Steady uniform flow in a trapezoidal channel.</summary>
    public class SteadyUniformFlow : FullAuditedAggregateRoot<Guid>
    {
        public const double G = 9.81;
        public Guid? CalculationID { get; set; }
        public double Q { get; set; }
        public double B { get; set; }
        public double M { get; set; }
        public double N { get; set; }
        public double I { get; set; }
        public double H0 { get; set; }
        public double A { get; set; }
        public double X { get; set; }
        public double R { get; set; }
        public double V { get; set; }
        public double Hc { get; set; }
        public double Fr { get; set; }

        /// <summary>
        /// Example: b = 2, m = 1, h = 1 gives area 3, wetted perimeter 2 + 2√2 ≈ 4.83 and top width
        /// 4.
        /// </summary>
        public static double Area(double b, double m, double h) => (b + m * h) * h;
        public static double Perimeter(double b, double m, double h) => b + 2 * h * Math.Sqrt(1 + m * m);
        public static double Top(double b, double m, double h) => b + 2 * m * h;

        /// <summary>Manning discharge at depth h.</summary>
        public static double Manning(double b, double m, double n, double i, double h)
        {
            var a = Area(b, m, h);
            return a * Math.Pow(a / Perimeter(b, m, h), 2.0 / 3) * Math.Sqrt(i) / n;
        }

        /// <summary>Manning friction slope n²v²/R^(4/3) at depth h.</summary>
        public static double FrictionSlope(double b, double m, double n, double v, double h)
            => n * n * v * v / Math.Pow(Area(b, m, h) / Perimeter(b, m, h), 4.0 / 3);

        /// <summary>Root of an increasing f above lo by bisection, the bracket grown upward first.</summary>
        public static double Bisect(Func<double, double> f, double lo = 0)
        {
            // The bracket doubles from lo + 1 while f is still negative and stops once hi reaches
            // 1e5, so from lo = 0 the last hi is 131072. If f never turns non-negative, every
            // bisection step raises lo and the result lands near that last hi.
            var hi = lo + 1;
            while (f(hi) < 0 && hi < 1e5) { lo = hi; hi *= 2; }
            for (int k = 0; k < 200 && hi - lo > 1e-10; k++)
            {
                var mid = (lo + hi) / 2;
                if (f(mid) < 0) lo = mid; else hi = mid;
            }
            return (lo + hi) / 2;
        }

        /// <summary>Critical depth: Q²/g = A³/top width.</summary>
        public static double CriticalDepth(double q, double b, double m)
            => Bisect(h => Math.Pow(Area(b, m, h), 3) / Top(b, m, h) - q * q / G);

        public void SufSub()
        {
            H0 = Bisect(h => Manning(B, M, N, I, h) - Q);
            A = Area(B, M, H0);
            X = Perimeter(B, M, H0);
            R = A / X;
            V = Q / A;
            Hc = CriticalDepth(Q, B, M);
            // Hydraulic depth A / top width at H0 enters the Froude number, and Fr above 1 means
            // the normal flow is supercritical.
            Fr = V / Math.Sqrt(G * A / Top(B, M, H0));
        }
    }
}

/*
 * Finds the first point whose X is at or above x and interpolates from the point before it; an
 * empty list yields 0.
 */
using System.Collections.Generic;

namespace Sylavex.EngineeringService.Commons
{
    /// <summary>
    /// 曲线插值：点按 X 升序，括住 x 的两点间线性，超出两端取端点值
    /// </summary>
    public static class CurveInterpolation
    {
        public static double Linear(IReadOnlyList<(double X, double Y)> points, double x)
        {
            if (points.Count == 0) return 0;
            if (x <= points[0].X) return points[0].Y;
            for (var i = 1; i < points.Count; i++)
            {
                if (x <= points[i].X)
                {
                    var (x1, y1) = points[i - 1];
                    var (x2, y2) = points[i];
                    // With points (0,0) and (10,20), x = 4 gives 0 + 4·20/10 = 8; two points at
                    // the same X return the later Y instead of dividing by zero.
                    return x2 == x1 ? y2 : y1 + (x - x1) * (y2 - y1) / (x2 - x1);
                }
            }
            return points[^1].Y;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using MathNet.Numerics.LinearAlgebra;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.ElasticFoundationBeams;

// 弹性地基梁 (Winkler): beam elements on nodal springs; deflection positive downward, sagging
// moment positive; Reaction is each node's spring force (kN).
public class ElasticFoundationBeam : FullAuditedAggregateRoot<Guid>
{
    public Guid? CalculationID { get; set; }
    public double Length { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double E { get; set; }
    public double K { get; set; }
    public int Segments { get; set; }
    public string LoadListStr { get; set; }
    // Stored as JSON in LoadListStr ("" = none), so a stored beam computes again.
    public List<EfbLoad> LoadList
    {
        get => string.IsNullOrEmpty(LoadListStr) ? null : JsonSerializer.Deserialize<List<EfbLoad>>(LoadListStr);
        set => LoadListStr = value == null ? "" : JsonSerializer.Serialize(value);
    }
    public double[] X { get; set; }
    public double[] Deflection { get; set; }
    public double[] Moment { get; set; }
    public double[] Shear { get; set; }
    public double[] Reaction { get; set; }
    public double MaxMoment { get; set; }
    public double MaxDeflection { get; set; }

    public void EfbSub()
    {
        int n = Math.Max(Segments, 1), nd = 2 * (n + 1);
        double dx = Length / n, ei = E * Width * Math.Pow(Height, 3) / 12;
        var ke = Matrix<double>.Build.DenseOfArray(new[,]
        {
            { 12, 6 * dx, -12, 6 * dx },
            { 6 * dx, 4 * dx * dx, -6 * dx, 2 * dx * dx },
            { -12, -6 * dx, 12, -6 * dx },
            { 6 * dx, 2 * dx * dx, -6 * dx, 4 * dx * dx },
        }) * (ei / (dx * dx * dx));
        var fe = new double[n, 4];
        foreach (var load in LoadList ?? new List<EfbLoad>())
        {
            if (load.Type == 2)
            {
                // partial uniform load: 2-point Gauss on each element's loaded part (exact for cubics)
                for (int e = 0; e < n; e++)
                {
                    double a = Math.Max(load.X, e * dx), b = Math.Min(load.X + load.Length, (e + 1) * dx);
                    if (b <= a) continue;
                    double m = (a + b) / 2, h = (b - a) / 2 / Math.Sqrt(3);
                    AddPoint(fe, n, dx, m - h, load.Value * (b - a) / 2, false);
                    AddPoint(fe, n, dx, m + h, load.Value * (b - a) / 2, false);
                }
            }
            else
                AddPoint(fe, n, dx, load.X, load.Value, load.Type == 1);
        }
        var kg = Matrix<double>.Build.Dense(nd, nd);
        var f = Vector<double>.Build.Dense(nd);
        double[] spring = new double[n + 1];
        for (int i = 0; i <= n; i++)
        {
            spring[i] = K * Width * dx * (i == 0 || i == n ? 0.5 : 1);
            kg[2 * i, 2 * i] += spring[i];
        }
        for (int e = 0; e < n; e++)
            for (int i = 0; i < 4; i++)
            {
                f[2 * e + i] += fe[e, i];
                for (int j = 0; j < 4; j++)
                    kg[2 * e + i, 2 * e + j] += ke[i, j];
            }
        var d = kg.Solve(f);
        X = new double[n + 1];
        Deflection = new double[n + 1];
        Reaction = new double[n + 1];
        Moment = new double[n + 1];
        Shear = new double[n + 1];
        for (int i = 0; i <= n; i++)
        {
            X[i] = i * dx;
            Deflection[i] = d[2 * i];
            Reaction[i] = spring[i] * d[2 * i];
        }
        for (int e = 0; e < n; e++)
        {
            // element end forces = ke·d − equivalent loads; a node takes the values right of it
            var end = ke * d.SubVector(2 * e, 4);
            for (int i = 0; i < 4; i++) end[i] -= fe[e, i];
            Moment[e] = end[1];
            Shear[e] = -end[0];
            if (e == n - 1)
            {
                Moment[n] = -end[3];
                Shear[n] = end[2];
            }
        }
        MaxMoment = Moment.MaxBy(Math.Abs);
        MaxDeflection = Deflection.MaxBy(Math.Abs);
    }

    // consistent nodal loads of a point force (or moment) at x through the Hermite shape functions;
    // a load on a node goes to the element on its left, so the node's shear is the one right of it
    private static void AddPoint(double[,] fe, int n, double dx, double x, double value, bool moment)
    {
        int e = Math.Clamp((int)Math.Ceiling(x / dx) - 1, 0, n - 1);
        double s = Math.Clamp((x - e * dx) / dx, 0, 1), s2 = s * s, s3 = s2 * s;
        double[] nv = moment
            ? new[] { (6 * s2 - 6 * s) / dx, 1 - 4 * s + 3 * s2, (6 * s - 6 * s2) / dx, 3 * s2 - 2 * s }
            : new[] { 1 - 3 * s2 + 2 * s3, dx * (s - 2 * s2 + s3), 3 * s2 - 2 * s3, dx * (s3 - s2) };
        for (int i = 0; i < 4; i++) fe[e, i] += value * nv[i];
    }
}

using Sylavex.EngineeringService.StormDesignFloods;
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.XajModels
{
    /// <summary>
    /// Xinanjiang model scheme: the inputs are linked through the CalculationXaj…ID groups.
    /// </summary>
    public class XajModel : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public Guid? CalculationXajParameterID { get; set; }
        public Guid? CalculationXajWatershedID { get; set; }
        public Guid? CalculationXajBasinPAndEID { get; set; }
        public Guid? CalculationXajRainfallID { get; set; }
        public Guid? CalculationXajEvaporateID { get; set; }
        // Time step (h)
        public double Dt { get; set; }
        public XajParameter Parameter { get; set; }
        public XajWatershed Watershed { get; set; }
        public List<List<XajBasinPAndE>> BasinPLists { get; set; }
        public List<List<XajBasinPAndE>> BasinEmLists { get; set; }
        public List<List<XajRainfall>> RainfallLists { get; set; }
        public List<List<XajEvaporate>> EvaporateLists { get; set; }
        // Station rainfall and pan evaporation (mm): row = step, column = station
        public double[,] P { get; set; }
        public double[,] EM { get; set; }
        // Sub-watershed areas (km2) and areal rainfall and evaporation (mm, row = step)
        public double[] AreaArr { get; set; }
        public double[,] PW { get; set; }
        public double[,] EW { get; set; }
        // Initial state of each sub-watershed
        public List<XajState> States { get; set; }
        // Outlet discharge (m3/s) per step
        public double[] Q { get; set; }
        public List<StormFloodRountingGraph> SfrgList { get; set; }

        public void Calculate()
        {
            if (Watershed != null)
            {
                AreaArr = Watershed.AreaSubWatershedArr;
                PW = Watershed.PW;
                EW = Watershed.EW;
            }
            int nz = PW.GetLength(0);
            Q = new double[nz];
            for (int i = 0; i < AreaArr.Length; i++)
            {
                // Run on a copy, so States keep the initial conditions and a rerun gives the same Q
                var s = States[i].Clone();
                for (int t = 0; t < nz; t++)
                {
                    Q[t] += Step(s, PW[t, i], EW[t, i], AreaArr[i]);
                }
            }
        }

        // One step of one sub-watershed: p and em in mm, area in km2; returns its outlet discharge
        private double Step(XajState s, double p, double em, double area)
        {
            var k = Parameter;
            // Three-layer evaporation
            double ep = k.KC * em, eu, el = 0, ed = 0;
            if (s.WU + p >= ep)
            {
                eu = ep;
            }
            else
            {
                eu = s.WU + p;
                double rest = ep - eu;
                if (s.WL >= k.C * k.LM)
                {
                    el = rest * s.WL / k.LM;
                }
                else if (s.WL >= k.C * rest)
                {
                    el = k.C * rest;
                }
                else
                {
                    el = s.WL;
                    ed = Math.Min(k.C * rest - el, s.WD);
                }
            }
            double pe = p - eu - el - ed;
            // Saturation-excess runoff r of the pervious part on the tension water curve
            double w = s.WU + s.WL + s.WD, r = 0;
            if (pe > 0)
            {
                double wmm = k.WM * (1 + k.B);
                double a = wmm * (1 - Math.Pow(Math.Max(1 - w / k.WM, 0), 1 / (1 + k.B)));
                r = pe + a < wmm ? pe - k.WM + w + k.WM * Math.Pow(1 - (pe + a) / wmm, 1 + k.B) : pe - k.WM + w;
                r = Math.Clamp(r, 0, pe);
            }
            // Layers: evaporation out, infiltration pe - r in from the top down
            s.WU += p - eu - r;
            s.WL -= el;
            s.WD -= ed;
            if (s.WU > k.UM)
            {
                s.WL += s.WU - k.UM;
                s.WU = k.UM;
            }
            if (s.WL > k.LM)
            {
                s.WD += s.WL - k.LM;
                s.WL = k.LM;
            }
            s.WD = Math.Min(s.WD, k.WM - k.UM - k.LM);
            // Free water storage on the runoff area FR splits r into surface, interflow, groundwater
            double rs = 0;
            if (r > 0)
            {
                double fr = r / pe;
                double sv = Math.Min(s.S * s.FR / fr, k.SM);
                double smm = k.SM * (1 + k.EX);
                double au = smm * (1 - Math.Pow(1 - sv / k.SM, 1 / (1 + k.EX)));
                rs = pe + au < smm ? fr * (pe + sv - k.SM + k.SM * Math.Pow(1 - (pe + au) / smm, 1 + k.EX)) : fr * (pe + sv - k.SM);
                rs = Math.Clamp(rs, 0, r);
                s.S = Math.Min(sv + (r - rs) / fr, k.SM);
                s.FR = fr;
            }
            double ri = k.KI * s.S * s.FR, rg = k.KG * s.S * s.FR;
            s.S *= 1 - k.KI - k.KG;
            // Linear reservoirs in m3/s (1 mm over area km2 in Dt h = area / (3.6 Dt)); the impervious part runs off at once
            double u = area / (3.6 * s.Dt);
            s.QS = k.CS * s.QS + (1 - k.CS) * ((1 - k.IM) * rs + k.IM * Math.Max(pe, 0)) * u;
            s.QI = k.CI * s.QI + (1 - k.CI) * (1 - k.IM) * ri * u;
            s.QG = k.CG * s.QG + (1 - k.CG) * (1 - k.IM) * rg * u;
            // River network lag, then Muskingum (KE in h) to the outlet
            double qr = k.CR * s.QR + (1 - k.CR) * (s.QS + s.QI + s.QG);
            double kx = k.KE * k.XE, den = k.KE - kx + 0.5 * s.Dt;
            double qm = ((0.5 * s.Dt - kx) * qr + (0.5 * s.Dt + kx) * s.QR + (k.KE - kx - 0.5 * s.Dt) * s.QM) / den;
            s.QR = qr;
            s.QM = qm;
            return qm;
        }
    }
}

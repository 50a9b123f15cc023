/*
 * Create or update input with the same seventeen Xinanjiang parameters as XajParameter, without an
 * Id.
 */
using System;

namespace Sylavex.EngineeringService.XajModels.Dtos
{
    public class CreateUpdateXajParameterDto
    {
        public Guid? CalculationID { get; set; }
        public double KC { get; set; }
        public double UM { get; set; }
        public double LM { get; set; }
        public double C { get; set; }
        public double WM { get; set; }
        public double B { get; set; }
        public double IM { get; set; }
        public double SM { get; set; }
        public double EX { get; set; }
        /// <summary>
        /// XajModel.Step multiplies free water by 1 − KI − KG each step, so the storage stays
        /// non-negative only while KI + KG ≤ 1.
        /// </summary>
        public double KG { get; set; }
        public double KI { get; set; }
        public double CS { get; set; }
        public double CI { get; set; }
        public double CG { get; set; }
        public double CR { get; set; }
        public double KE { get; set; }
        public double XE { get; set; }
    }
}

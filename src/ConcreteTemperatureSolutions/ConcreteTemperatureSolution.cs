/*
 * InitP110 fills the ten inputs with a worked case. CtsSub reads only those inputs and overwrites
 * every output, each step building on the one before: the rises, the peak, both differences, the
 * length-based foundation limit, the highest allowable placing temperature and the pass flag.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.ConcreteTemperatureSolutions
{
    // 混凝土温控: adiabatic rise, peak temperature and the allowed temperature differences
    public class ConcreteTemperatureSolution : FullAuditedAggregateRoot<Guid>
    {
        public Guid? CalculationID { get; set; }
        public double CementContent { get; set; }
        public double HydrationHeat { get; set; }
        public double SpecificHeat { get; set; }
        public double Density { get; set; }
        public double HeatRatio { get; set; }
        public double PlacingTemperature { get; set; }
        public double AirTemperature { get; set; }
        public double StableTemperature { get; set; }
        public double BlockLength { get; set; }
        public double AllowableInnerOuter { get; set; }
        public double AdiabaticRise { get; set; }
        public double TemperatureRise { get; set; }
        public double MaxTemperature { get; set; }
        public double FoundationDifference { get; set; }
        public double AllowableFoundation { get; set; }
        public double InnerOuterDifference { get; set; }
        public double MaxPlacingTemperature { get; set; }
        public bool FlagOk { get; set; }

        // worked example: a 30 m block of mass concrete placed at 18 °C
        public void InitP110()
        {
            CementContent = 200;
            HydrationHeat = 330;
            SpecificHeat = 0.97;
            Density = 2400;
            HeatRatio = 0.5;
            PlacingTemperature = 18;
            AirTemperature = 15;
            StableTemperature = 12;
            BlockLength = 30;
            AllowableInnerOuter = 20;
        }

        public void CtsSub()
        {
            // The example inputs give 200·330/(0.97·2400) ≈ 28.35 °C. The rise actually kept is
            // HeatRatio of that, 14.18 °C, so the peak is 32.18 °C.
            AdiabaticRise = CementContent * HydrationHeat / (SpecificHeat * Density);
            TemperatureRise = HeatRatio * AdiabaticRise;
            MaxTemperature = PlacingTemperature + TemperatureRise;
            FoundationDifference = MaxTemperature - StableTemperature;
            // Each length band includes its upper end: up to 17 m allows 26, up to 21 m allows 24,
            // up to 30 m allows 22, up to 40 m allows 19, and anything longer allows 16. The 30 m
            // example therefore gets 22.
            AllowableFoundation = BlockLength <= 17 ? 26 : BlockLength <= 21 ? 24 : BlockLength <= 30 ? 22 : BlockLength <= 40 ? 19 : 16;
            InnerOuterDifference = MaxTemperature - AirTemperature;
            // This is the placing temperature at which the foundation difference would exactly
            // reach its limit: 12 + 22 − 14.18 ≈ 19.82 °C in the example.
            MaxPlacingTemperature = StableTemperature + AllowableFoundation - TemperatureRise;
            // Both limits must hold; in the example, 20.18 ≤ 22 and 17.18 ≤ 20, so the case
            // passes.
            FlagOk = FoundationDifference <= AllowableFoundation && InnerOuterDifference <= AllowableInnerOuter;
        }
    }
}

/*
 * Pipe structural design record returned to clients. It holds the inputs, the optional linked
 * Calculation, FlagOk and PsdrList. PsdrList mirrors the three rows PipeStructuralDesign.PsdSub
 * builds: earth pressure, internal water pressure and combined. FlagOk reflects only the combined
 * row's stress.
 */
using System;
using System.Collections.Generic;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.PipeStructuralDesigns.Dtos
{
    public class PipeStructuralDesignDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public CalculationDto Calculation { get; set; }
        public double D { get; set; }
        public double Thickness { get; set; }
        public double CoverDepth { get; set; }
        public double SoilUnitWeight { get; set; }
        public double Cd { get; set; }
        public double InternalPressure { get; set; }
        public double TensileStrength { get; set; }
        public bool FlagOk { get; set; }
        public List<PipeStructuralDesignResultDto> PsdrList { get; set; }
    }
}

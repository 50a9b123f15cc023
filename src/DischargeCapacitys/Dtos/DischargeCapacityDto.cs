/*
 * Returns a discharge scheme with its nested calculation, its inputs and the computed Z–Q rows,
 * which run from the crest elevation up to ZMax in ZStep increments.
 */
using System;
using System.Collections.Generic;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.DischargeCapacitys.Dtos;

public class DischargeCapacityDto : EntityDto<Guid>
{
    public CalculationDto Calculation { get; set; }
    public Guid? CalculationID { get; set; }
    /// <summary>
    /// The id stamped on every computed row; when it is null, the rows carry Guid.Empty.
    /// </summary>
    public Guid? CalculationCurveZqID { get; set; }
    public double CrestElevation { get; set; }
    public int HoleNum { get; set; }
    public double HoleWidth { get; set; }
    public double DischargeCoefficient { get; set; }
    public double ContractionCoefficient { get; set; }
    public double SubmergenceCoefficient { get; set; }
    public double ZMax { get; set; }
    public double ZStep { get; set; }
    public List<CurveZqDto> CurveZqList { get; set; }
}

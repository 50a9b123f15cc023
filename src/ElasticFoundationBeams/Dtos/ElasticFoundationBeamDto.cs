/*
 * Returns a beam with its inputs and EfbSub's nodal results: positions, deflection, moment, shear
 * and spring reaction, each with max(Segments,1)+1 entries. It also carries the largest-magnitude
 * moment and deflection, with their signs kept.
 */
using System;
using System.Collections.Generic;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.ElasticFoundationBeams.Dtos;

public class ElasticFoundationBeamDto : EntityDto<Guid>
{
    public Guid? CalculationID { get; set; }
    public CalculationDto Calculation { get; set; }
    public double Length { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double E { get; set; }
    public double K { get; set; }
    public int Segments { get; set; }
    public List<EfbLoad> LoadList { get; set; }
    /// <summary>
    /// Node positions i·Length/n, running from 0 to Length.
    /// </summary>
    public double[] X { get; set; }
    public double[] Deflection { get; set; }
    public double[] Moment { get; set; }
    public double[] Shear { get; set; }
    public double[] Reaction { get; set; }
    public double MaxMoment { get; set; }
    public double MaxDeflection { get; set; }
}

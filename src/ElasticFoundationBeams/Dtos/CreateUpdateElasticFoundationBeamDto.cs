/*
 * Client input for a Winkler beam: length, width, height, modulus E, subgrade modulus K, element
 * count (values below 1 are treated as one) and the load list.
 */
using System;
using System.Collections.Generic;

namespace Sylavex.EngineeringService.ElasticFoundationBeams.Dtos;

public class CreateUpdateElasticFoundationBeamDto
{
    public Guid? CalculationID { get; set; }
    public double Length { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double E { get; set; }
    public double K { get; set; }
    public int Segments { get; set; }
    public List<EfbLoad> LoadList { get; set; }
}

/*
 * Flood routing list row holding only its id, calculation link and start level.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.FloodRountings.Dtos;

public class FloodRountingTableDto : EntityDto<Guid>
{
    public Guid? CalculationID { get; set; }
    public double StartLevel { get; set; }
}

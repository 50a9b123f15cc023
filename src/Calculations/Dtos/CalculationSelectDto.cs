/*
 * Reduced Calculation view that carries only the Id, number, scheme name and type.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.Calculations.Dtos
{
    public class CalculationSelectDto : EntityDto<Guid>
    {
        public string CalculationNumber { get; set; }
        public string SchemeName { get; set; }
        public string CalculationType { get; set; }
    }
}

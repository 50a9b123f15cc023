/*
 * Row shape of a Calculation keyed by its Guid Id, carrying the entity's eight descriptive fields
 * and matching CalculationDto field for field.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.Calculations.Dtos
{
    public class CalculationTableDto : EntityDto<Guid>
    {
        public Guid? ProjectID { get; set; }
        public string ProjectNameShort { get; set; }
        public string CalculationNumber { get; set; }
        public string SchemeName { get; set; }
        public string CalculationLabel { get; set; }
        public string CalculationType { get; set; }
        public string BuildingName { get; set; }
        public string CascadeId { get; set; }
    }
}

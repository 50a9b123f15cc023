using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos
{
    public class FloodRountingConditionDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; } = Guid.Empty; // Guid.Empty marks a row not yet saved
        public double Mileage { get; set; }
        public double Discharge { get; set; }
    }
}

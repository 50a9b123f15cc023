/*
 * Read-side row of the horizontal layout table. DmTypeNumber is the same field that
 * RiverSectionDesignDto rows carry.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos
{
    public class HorizontalSectionLayoutDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; } = Guid.Empty; // Guid.Empty marks a row not yet saved
        public double Mileage { get; set; }
        public int DmTypeNumber { get; set; }
        public double LocalLossCoefficient { get; set; }
    }
}

/*
 * Row shape for listing storm design floods, carrying only the Id, the calculation link, and the
 * F, L, J, return period and duration inputs.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.StormDesignFloods.Dtos
{
    public class StormDesignFloodTableDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public double F { get; set; }
        public double L { get; set; }
        public double J { get; set; }
        public int ReturnPeriod { get; set; }
        public double Duration { get; set; }
    }
}

/*
 * Slim pick-list view of a storm design flood: its Id, calculation and return period.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.StormDesignFloods.Dtos
{
    public class StormDesignFloodSelectDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public int ReturnPeriod { get; set; }
    }
}

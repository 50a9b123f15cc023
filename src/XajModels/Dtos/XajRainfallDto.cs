/*
 * Read shape of one station's rainfall value, adding the Id from EntityDto.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.XajModels.Dtos
{
    public class XajRainfallDto : EntityDto<Guid>
    {
        public Guid? CalculationID { get; set; }
        public string WaterObjectCode { get; set; }
        public double Dt { get; set; }
        public double P { get; set; }
    }
}

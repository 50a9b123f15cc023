using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.ProfitingRegulations.Dtos;

public class ProfitingRegulationResultDto : EntityDto<Guid>
{
    /// <summary>Guid.Empty until saved: the service saves a list whose first row has none yet</summary>
    public Guid? CalculationID { get; set; } = Guid.Empty;
    public int Sksd { get; set; }
    public int Days { get; set; }
    public double Inflow { get; set; }
    public double Demand { get; set; }
    public double StorageStart { get; set; }
    public double StorageEnd { get; set; }
    public double WaterLevelEnd { get; set; }
    public double Supply { get; set; }
    public double Spill { get; set; }
    public double Shortage { get; set; }
}

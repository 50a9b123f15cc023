/*
 * Read shape of an XajModel scheme, adding the linked Calculation. After XajModel.Calculate runs,
 * Q holds the outlet discharge per step summed over all sub-watersheds, and States still hold the
 * initial values because the run works on clones.
 */
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.StormDesignFloods.Dtos;
using System;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.XajModels.Dtos
{
    public class XajModelDto : EntityDto<Guid>
    {
        public CalculationDto Calculation { get; set; }
        public Guid? CalculationID { get; set; }
        public Guid? CalculationXajParameterID { get; set; }
        public Guid? CalculationXajWatershedID { get; set; }
        public Guid? CalculationXajBasinPAndEID { get; set; }
        public Guid? CalculationXajRainfallID { get; set; }
        public Guid? CalculationXajEvaporateID { get; set; }
        public double Dt { get; set; }
        public XajParameterDto Parameter { get; set; }
        public XajWatershedDto Watershed { get; set; }
        public List<List<XajBasinPAndEDto>> BasinPLists { get; set; }
        public List<List<XajBasinPAndEDto>> BasinEmLists { get; set; }
        public List<List<XajRainfallDto>> RainfallLists { get; set; }
        public List<List<XajEvaporateDto>> EvaporateLists { get; set; }
        public double[,] P { get; set; }
        public double[,] EM { get; set; }
        public double[] AreaArr { get; set; }
        /// <summary>
        /// PW's row count sets the number of steps in Calculate, and column i feeds sub-watershed
        /// i.
        /// </summary>
        public double[,] PW { get; set; }
        public double[,] EW { get; set; }
        /// <summary>
        /// Calculate reads States[i] for each entry of AreaArr, so this list needs at least as many
        /// states as there are areas.
        /// </summary>
        public List<XajState> States { get; set; }
        public double[] Q { get; set; }
        public List<StormFloodRountingGraphDto> SfrgList { get; set; }
    }
}

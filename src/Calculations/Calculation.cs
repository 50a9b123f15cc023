/*
 * Audited aggregate root for one calculation record. It holds an optional project id, text fields
 * for the project short name, number, scheme, label, type and building, and the CascadeId that
 * ICascadedId requires.
 */
using System;
using Sylavex.EngineeringService.commons;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.Calculations
{
    /// <summary>
    /// 计算记录
    /// </summary>
    public class Calculation : FullAuditedAggregateRoot<Guid>, ICascadedId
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

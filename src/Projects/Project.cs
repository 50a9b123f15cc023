/*
 * Project aggregate with ABP full auditing and soft delete. It holds the number, names, archive
 * flag and optional organization, plus the CascadeId string that satisfies ICascadedId.
 */
using System;
using Sylavex.EngineeringService.commons;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.Projects
{
    /// <summary>
    /// 项目
    /// </summary>
    public class Project : FullAuditedAggregateRoot<Guid>, ICascadedId
    {
        public string ProjectNumber { get; set; }
        public string ProjectName { get; set; }
        public string ProjectNameShort { get; set; }
        public bool FlagArchive { get; set; }
        public Guid? OrganizationId { get; set; }
        public string CascadeId { get; set; }
    }
}

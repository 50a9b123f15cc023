/*
 * Reduced project shape carrying only the Id, number and short name.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.Projects.Dtos
{
    public class ProjectSelectDto : EntityDto<Guid>
    {
        public string ProjectNumber { get; set; }
        public string ProjectNameShort { get; set; }
    }
}

/*
 * Input for creating or updating a project: number, full and short names, archive flag, optional
 * organization, and the CascadeId string.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.Projects.Dtos
{
    public class CreateUpdateProjectDto
    {
        public string ProjectNumber { get; set; }
        public string ProjectName { get; set; }
        public string ProjectNameShort { get; set; }
        public bool FlagArchive { get; set; }
        public Guid? OrganizationId { get; set; }
        public string CascadeId { get; set; }
    }
}

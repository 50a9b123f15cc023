// Stand-in for the platform's organization service (Sylavex.CommonService): organizations and user links, kept as tables of the same database.
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Modularity;

namespace Sylavex.CommonService.Organizations
{
    public class Organization : AggregateRoot<Guid>
    {
        /// <summary>The organization's path in the tree, e.g. ".0.0007.0001."</summary>
        public string CascadeId { get; set; }
        public string Name { get; set; }
    }
}

namespace Sylavex.CommonService.Users
{
    public class UserOrganization : Entity<Guid>
    {
        public Guid UserId { get; set; }
        public Guid OrganizationId { get; set; }
    }
}

namespace Sylavex.CommonService.EntityFrameworkCore
{
    using Sylavex.CommonService.Organizations;
    using Sylavex.CommonService.Users;

    public class CommonServiceEntityFrameworkCoreModule : AbpModule { }

    public static class CommonServiceModelBuilderExtensions
    {
        public static void ConfigureCommonService(this ModelBuilder builder)
        {
            builder.Entity<Organization>().ToTable("CommonOrganizations");
            builder.Entity<UserOrganization>().ToTable("CommonUserOrganizations");
        }
    }
}

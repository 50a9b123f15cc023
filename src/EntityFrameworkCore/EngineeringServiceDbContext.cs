/*
 * Builds the engineering service's EF Core model by applying the common-service mapping and then
 * ABP's identity mapping to the builder, both before the AbpDbContext base pass runs.
 */
using Microsoft.EntityFrameworkCore;
using Sylavex.CommonService.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Identity.EntityFrameworkCore;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    /// <summary>
    /// 一个库：本服务的全部实体（由基类按程序集登记），机构与身份表
    /// </summary>
    public class EngineeringServiceDbContext(DbContextOptions<EngineeringServiceDbContext> options)
        : AbpDbContext<EngineeringServiceDbContext>(options)
    {
        protected override void OnModelCreating(ModelBuilder builder)
        {
            builder.ConfigureCommonService();
            builder.ConfigureIdentity();
            base.OnModelCreating(builder);
        }
    }
}

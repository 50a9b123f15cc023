/*
 * Registers EngineeringServiceDbContext with ABP as a SQLite EF Core context, and makes ABP
 * initialize the domain module before this one.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace Sylavex.EngineeringService.EntityFrameworkCore
{
    /// <summary>
    /// SQLite，连接串 Default
    /// </summary>
    [DependsOn(typeof(EngineeringServiceDomainModule))]
    public class EngineeringServiceEntityFrameworkCoreModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            // The connection string is looked up through the service provider passed to the
            // lambda, not captured when the module is configured.
            context.Services.AddAbpDbContext<EngineeringServiceDbContext>((sp, options) =>
                options.UseSqlite(sp.GetRequiredService<IConfiguration>().GetConnectionString("Default")));
        }
    }
}

/*
 * Declares the ABP module for the service's application layer. Its dependencies are listed so that
 * ABP configures them before this module. It then sets up AutoMapper as the object mapper and
 * loads the mapping profiles found alongside this module.
 */
using Microsoft.Extensions.DependencyInjection;
using Sylavex.CommonService.EntityFrameworkCore;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Identity.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace Sylavex.EngineeringService
{
    [DependsOn(
        typeof(CommonServiceEntityFrameworkCoreModule),
        typeof(AbpIdentityEntityFrameworkCoreModule),
        typeof(EngineeringServiceDomainModule),
        typeof(EngineeringServiceApplicationContractsModule),
        typeof(AbpDddApplicationModule),
        typeof(AbpAutoMapperModule)
    )]
    public class EngineeringServiceApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            // Registers the object mapper under this module type, which is the ObjectMapperContext
            // that the application service base class selects.
            context.Services.AddAutoMapperObjectMapper<EngineeringServiceApplicationModule>();

            Configure<AbpAutoMapperOptions>(options =>
            {
                // With validation off, profiles are not checked at startup, so unmapped
                // destination members raise no configuration error.
                options.AddMaps<EngineeringServiceApplicationModule>(validate: false);
            });
        }
    }
}

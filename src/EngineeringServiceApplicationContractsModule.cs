using Volo.Abp.Modularity;

namespace Sylavex.EngineeringService
{
    /// <summary>
    /// 应用层契约：DTO、应用服务接口、权限定义
    /// </summary>
    public class EngineeringServiceApplicationContractsModule : AbpModule
    {
    }
}

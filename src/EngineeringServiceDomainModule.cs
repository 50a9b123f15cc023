using Volo.Abp.Modularity;

namespace Sylavex.EngineeringService
{
    /// <summary>
    /// 领域层：实体、仓储接口
    /// </summary>
    public class EngineeringServiceDomainModule : AbpModule
    {
    }
}

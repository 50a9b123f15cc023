namespace Sylavex.EngineeringService.Localization
{
    /// <summary>
    /// 本服务的本地化资源类型
    /// </summary>
    public class EngineeringServiceResource
    {
    }
}

using Volo.Abp.Application.Dtos;

namespace Sylavex.EngineeringService.Commons
{
    /// <summary>
    /// 列表查询：Filter 为 JSON [{"id":"字段","value":"值"}]，SelectTypes 为 JSON 选择条件
    /// </summary>
    public class GetInputDto : PagedAndSortedResultRequestDto
    {
        public string Filter { get; set; }
        public string SelectTypes { get; set; }
    }
}

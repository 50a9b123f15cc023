/*
 * Exposes elastic foundation beam records as an ABP CRUD application service, and adds lookup by
 * calculation, text-file import, on-demand calculation and saving together with the linked
 * calculation record. Reads go through GetAsync, which checks the get policy and attaches the
 * calculation fetched from CommonAppService. GetByCalculationID and CalById both route through it.
 * Cal and CalById map a DTO to the entity, run EfbSub on it and map the entity back, storing
 * nothing. SaveModelDtoAsync saves the calculation first, then inserts or updates the beam with
 * that calculation's Id.
 */
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.ElasticFoundationBeams.Dtos;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.ElasticFoundationBeams;

/// <summary>
/// 弹性地基梁应用层服务实现
/// </summary>
public class ElasticFoundationBeamAppService : CrudAppService<ElasticFoundationBeam, ElasticFoundationBeamDto, Guid, GetInputDto, CreateUpdateElasticFoundationBeamDto, CreateUpdateElasticFoundationBeamDto>, IElasticFoundationBeamAppService
{


    /// <summary>
    /// Same repository passed to the base class, kept typed so these methods can query and insert
    /// directly.
    /// </summary>
    private readonly IElasticFoundationBeamRepository _repository;
    private readonly CommonAppService _commonAppService;
    /// <summary>
    /// Get and list share one policy name, while create, update and delete each have their own;
    /// SaveModelDtoAsync checks the create or update one itself.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "EngineeringService.ElasticFoundationBeam";
    protected override string GetListPolicyName { get; set; } = "EngineeringService.ElasticFoundationBeam";
    protected override string CreatePolicyName { get; set; } = "EngineeringService.ElasticFoundationBeam.Create";
    protected override string UpdatePolicyName { get; set; } = "EngineeringService.ElasticFoundationBeam.Update";
    protected override string DeletePolicyName { get; set; } = "EngineeringService.ElasticFoundationBeam.Delete";

    /// <summary>
    /// 构造函数
    /// 使用依赖注入获取仓储接口的实现实例
    /// </summary>
    /// <param name="repository">弹性地基梁仓储接口的实现</param>
    public ElasticFoundationBeamAppService(CommonAppService commonAppService, IElasticFoundationBeamRepository repository)
        : base(repository)
    {
        _repository = repository;
        _commonAppService = commonAppService;
    }
    /// <summary>
    /// 根据工程文件主键查询
    /// </summary>
    public async Task<ElasticFoundationBeamDto> GetByCalculationID(Guid calId)
    {
        // Takes the first beam whose CalculationID matches; if several match, which one comes back
        // depends on the query's order.
        var item = (await _repository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.CalculationID == calId).FirstOrDefault();
        if (item == null) return null;
        // Reloads through GetAsync so the get policy is checked and Calculation is attached, at
        // the cost of reading the row twice.
        return await GetAsync(item.Id).ConfigureAwait(false);
    }

    /// <summary>
    /// 根据主键查询
    /// </summary>
    /// <param name="id">弹性地基梁主键</param>
    /// <returns></returns>
    public override async Task<ElasticFoundationBeamDto> GetAsync(Guid id)
    {
        await CheckGetPolicyAsync().ConfigureAwait(false);
        var item = await _repository.FindAsync(id).ConfigureAwait(false);
        // Returns null instead of throwing for an unknown id; CalById turns that null into
        // EntityNotFoundException.
        if (item == null) return null;
        var dto = ObjectMapper.Map<ElasticFoundationBeam, ElasticFoundationBeamDto>(item);
        dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID).ConfigureAwait(false);
        return dto;
    }

    /// <summary>
    /// 上传导入
    /// </summary>
    /// <param name="files">上传的文件</param>
    /// <returns></returns>
    public ElasticFoundationBeamDto ImportFromUpload(List<IFormFile> files)
    {
        string modelName = "ElasticFoundationBeam";
        var dto = new ElasticFoundationBeamDto();
        // Picks the first upload whose file name contains the model name, such as
        // ElasticFoundationBeam_1.txt; other files are ignored, and no match returns null.
        IFormFile file = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault();
        if (file == null) return null;
        // The parser gets the DTO's type info and its results are filtered to
        // ElasticFoundationBeamDto; the empty DTO created above only supplies that type.
        dto = SylavexClassLibrary.ImportDataFromUploadTxt(file, dto.GetType().GetTypeInfo()).OfType<ElasticFoundationBeamDto>().FirstOrDefault();
        if (dto == null) return null;
        // Mapping to the entity and back means the returned DTO holds only values that both
        // mappings carry.
        var item = this.ObjectMapper.Map<ElasticFoundationBeamDto, ElasticFoundationBeam>(dto);
        dto = this.ObjectMapper.Map<ElasticFoundationBeam, ElasticFoundationBeamDto>(item);

        return dto;
    }

    /// <summary>
    /// 弹性地基梁-计算
    /// </summary>
    public ActionResult<ElasticFoundationBeamDto> Cal(ElasticFoundationBeamDto dto)
    {
        var model = ObjectMapper.Map<ElasticFoundationBeamDto, ElasticFoundationBeam>(dto);
        // The calculation runs on the entity, not the DTO; the result is whatever the reverse
        // mapping copies back, and nothing is persisted.
        model.EfbSub();
        dto = ObjectMapper.Map<ElasticFoundationBeam, ElasticFoundationBeamDto>(model);
        return dto;
    }

    /// <summary>
    /// 弹性地基梁计算
    /// </summary>
    /// <param name="id">弹性地基梁主键</param>
    /// <returns></returns>
    public async Task<ElasticFoundationBeamDto> CalById(Guid id)
    {
        var dto = await GetAsync(id).ConfigureAwait(false);
        // GetAsync signals an unknown id with null, so the not-found exception is raised here.
        if (dto == null) throw new EntityNotFoundException(typeof(ElasticFoundationBeam), id);
        var model = ObjectMapper.Map<ElasticFoundationBeamDto, ElasticFoundationBeam>(dto);
        model.EfbSub();
        dto = ObjectMapper.Map<ElasticFoundationBeam, ElasticFoundationBeamDto>(model);
        return dto;
    }

    /// <summary>
    /// 保存
    /// </summary>
    /// <param name="input"></param>
    /// <param name="flagSaveas"></param>
    /// <returns></returns>
    public async Task<ElasticFoundationBeamDto> SaveModelDtoAsync(ElasticFoundationBeamDto input, bool flagSaveas = false)
    {
        // Save-as and a new record (empty Id) both count as creation and need the create policy;
        // any other save needs the update policy.
        if (flagSaveas || input.Id == Guid.Empty)
        {
            await CheckCreatePolicyAsync().ConfigureAwait(false);
        }
        else
        {
            await CheckUpdatePolicyAsync().ConfigureAwait(false);
        }
        if (input.Calculation == null) input.Calculation = new CalculationDto();
        // Copying happens only when the input already has a calculation: the copy's scheme name
        // gets the suffix and its Id is cleared, the same empty-Id marker used for new beams.
        if (flagSaveas && input.CalculationID.HasValue)
        {
            input.Calculation.SchemeName = input.Calculation.SchemeName + "-副本";
            input.Calculation.Id = Guid.Empty;
        }

        input.Calculation.CalculationLabel = "弹性地基梁";
        input.Calculation.CalculationType = nameof(ElasticFoundationBeam);  //获取类名
        // The calculation is saved first because its returned Id becomes the beam's CalculationID.
        input.Calculation = await _commonAppService.SaveCalculation(input.Calculation).ConfigureAwait(false);
        input.CalculationID = input.Calculation.Id;
        if (flagSaveas || input.Id == Guid.Empty)   // 新增  另保存=新增1个
        {
            // Clearing Id makes a save-as insert a new row instead of overwriting the source; the
            // key assigned on insert is copied back into the input.
            input.Id = Guid.Empty;
            var item = this.ObjectMapper.Map<ElasticFoundationBeamDto, ElasticFoundationBeam>(input);
            var saveitem = await _repository.InsertAsync(item).ConfigureAwait(false);

            input.Id = saveitem.Id;

        }
        else                            // 编辑
        {
            // Loads the stored entity and maps the input onto it, so fields the mapping skips keep
            // their stored values.
            var item = await _repository.GetAsync(input.Id).ConfigureAwait(false);
            this.ObjectMapper.Map<ElasticFoundationBeamDto, ElasticFoundationBeam>(input, item);
            await _repository.UpdateAsync(item).ConfigureAwait(false);
        }
        // Returns the input DTO carrying its new Id and CalculationID, not a reloaded copy.
        return input;
    }
}

/*
 * Application service for discharge-capacity records. On top of the inherited CRUD it adds import
 * from uploaded text files, an in-memory calculation and a combined save. Each record links to two
 * calculation records. CalculationID points to its own calculation. CalculationCurveZqID
 * identifies a group of CurveZq rows, which are stored and loaded separately from the main entity.
 * Saving runs in a fixed order: the calculation record is written first, then the CurveZq rows are
 * replaced, then the main entity is inserted or updated.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.DischargeCapacitys.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.DischargeCapacitys;

public class DischargeCapacityAppService : CrudAppService<
                        DischargeCapacity,
                        DischargeCapacityDto,
                        Guid,
                        GetInputDto,
                        CreateUpdateDischargeCapacityDto,
                        CreateUpdateDischargeCapacityDto
                    >, IDischargeCapacityAppService
{
    private readonly IDischargeCapacityRepository _repository;
    /// <summary>
    /// CurveZq rows belong to a record by matching their CalculationID to the record's
    /// CalculationCurveZqID, not by a foreign key on the record itself.
    /// </summary>
    private readonly IRepository<CurveZq> _curveZqRepository;
    private readonly ICommonAppService _commonAppService;

    /// <summary>
    /// Get and list share one read policy, while create, update and delete each check their own
    /// child policy; SaveModelDtoAsync checks the create or update policy itself.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "EngineeringService.DischargeCapacity";
    protected override string GetListPolicyName { get; set; } = "EngineeringService.DischargeCapacity";
    protected override string CreatePolicyName { get; set; } = "EngineeringService.DischargeCapacity.Create";
    protected override string UpdatePolicyName { get; set; } = "EngineeringService.DischargeCapacity.Update";
    protected override string DeletePolicyName { get; set; } = "EngineeringService.DischargeCapacity.Delete";

    public DischargeCapacityAppService(
        IRepository<CurveZq> curveZqRepository,
        ICommonAppService commonAppService,
        IDischargeCapacityRepository repository
    ) : base(repository)
    {
        _repository = repository;
        _curveZqRepository = curveZqRepository;
        _commonAppService = commonAppService;
    }

    public async Task<DischargeCapacityDto?> GetByCalculationID(Guid calId)
    {
        // If several records share a calculation, whichever the query yields first is used; going
        // through GetAsync reapplies the read check and loads the curve rows.
        var item = (await _repository.GetQueryableAsync()).FirstOrDefault(x => x.CalculationID == calId);
        if (item == null) return null;
        return await GetAsync(item.Id);
    }

    /// <summary>
    /// 工情信息
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async override Task<DischargeCapacityDto?> GetAsync(Guid id)
    {
        // The policy is checked before lookup, so unauthorized callers fail whether or not the
        // record exists.
        await CheckGetPolicyAsync();
        var item = await _repository.FindAsync(id);
        // A missing record returns null rather than throwing; CalByID turns that null into
        // EntityNotFoundException.
        if (item == null) return null;

        //子项
        item.CurveZqList = (await _curveZqRepository.GetListAsync(x => x.CalculationID == item.CalculationCurveZqID)).OrderBy(x=>x.Z).ToList();
        var dto = ObjectMapper.Map<DischargeCapacity, DischargeCapacityDto>(item);
        // The calculation record is attached after mapping because it comes from the common
        // service, not from the entity.
        dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID);

        return dto;
    }

    /// <summary>
    /// 导入
    /// </summary>
    /// <param name="files"></param>
    /// <returns></returns>
    public DischargeCapacityDto? ImportFromUpload(List<IFormFile> files)
    {
        //主表
        var modelName = nameof(DischargeCapacity);
        DischargeCapacityDto dto = new();
        // The first upload whose file name contains "DischargeCapacity" is taken as the main file.
        var fileDischargeCapacity = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault();
        // Without a main file nothing is imported, even if a curve file is present.
        if (fileDischargeCapacity == null) return null;
        // Only the first parsed record is kept; any further rows in the main file are dropped.
        dto = SylavexClassLibrary.ImportDataFromUploadTxt(fileDischargeCapacity, dto.GetType().GetTypeInfo()).OfType<DischargeCapacityDto>().FirstOrDefault();
        if (dto == null) return null;
        //子项
        var CalculationType =nameof(CurveZq);
        var fileCurveZqs = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
        // Without a curve file, CurveZqList keeps whatever the main-file parse produced.
        if (fileCurveZqs != null)
            dto.CurveZqList =SylavexClassLibrary.
                ImportDataFromUploadTxt(fileCurveZqs, typeof(CurveZqDto).GetTypeInfo()).OfType<CurveZqDto>().ToList();

        //处理模型
        var model = ObjectMapper.Map<DischargeCapacityDto, DischargeCapacity>(dto);
        // Round-tripping through the entity makes the returned DTO take the shape the entity
        // mapping produces; nothing is persisted.
        dto = ObjectMapper.Map<DischargeCapacity, DischargeCapacityDto>(model);
        return dto;
    }

    /// <summary>
    /// 计算
    /// </summary>
    /// <param name="dto"></param>
    /// <returns></returns>
    public ActionResult<DischargeCapacityDto> Cal(DischargeCapacityDto dto)
    {
        //计算
        var model = ObjectMapper.Map<DischargeCapacityDto, DischargeCapacity>(dto);
        // DcCurveZqSub runs on the mapped entity and its effect is read back by mapping again;
        // nothing is saved.
        model.DcCurveZqSub();
        dto = ObjectMapper.Map<DischargeCapacity, DischargeCapacityDto>(model);
        return dto;
    }

    /// <summary>
    /// 计算By主表ID
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<DischargeCapacityDto> CalById(Guid id)
    {
        // Loading through GetAsync brings in the sorted CurveZq rows and applies the read policy.
        var dto = await GetAsync(id);
        if (dto == null) throw new EntityNotFoundException(typeof(DischargeCapacity), id);

        var model = ObjectMapper.Map<DischargeCapacityDto, DischargeCapacity>(dto);
        model.DcCurveZqSub();
        dto = ObjectMapper.Map<DischargeCapacity, DischargeCapacityDto>(model);
        return dto;
    }


    /// <summary>
    /// 保存
    /// </summary>
    /// <param name="input"></param>
    /// <param name="flagSaveas"></param>
    /// <returns></returns>
    public async Task<DischargeCapacityDto?> SaveModelDtoAsync(DischargeCapacityDto input, bool flagSaveas = false)
    {
        // Save-as or an empty Id counts as creation; everything else needs the update permission.
        if (flagSaveas || input.Id == Guid.Empty) await CheckCreatePolicyAsync();
        else await CheckUpdatePolicyAsync();
        if (input.Calculation == null) input.Calculation = new CalculationDto();
        //泄流、计算
        if (flagSaveas && input.CalculationID != null)
        {
            // On save-as the scheme name gains the suffix and the Id is cleared, so
            // SaveCalculation receives a calculation with no Id; "Plan A" becomes "Plan A-副本".
            input.Calculation.SchemeName += "-副本";
            input.Calculation.Id = Guid.Empty;
        }

        // The label and type are overwritten on every save, whatever the caller sent.
        input.Calculation.CalculationLabel = "溢洪道泄流能力计算";
        input.Calculation.CalculationType = nameof(DischargeCapacity);
        input.Calculation = await _commonAppService.SaveCalculation(input.Calculation);
        // The main record is relinked to the Id that SaveCalculation returns, which is new when
        // one was created.
        input.CalculationID = input.Calculation.Id;
        //子表
        if (input.CurveZqList != null)
        {
            // Only the first row is inspected: if it already carries a group Id and this is not
            // save-as, the old group rows are deleted and the incoming rows are inserted keeping
            // their own Ids and CalculationIDs.
            if (input.CurveZqList.Count > 0 && input.CurveZqList[0].CalculationID != Guid.Empty && !flagSaveas)
            {
                //删除原有子项
                var oldlist = await _curveZqRepository.GetListAsync(x => x.CalculationID == input.CalculationCurveZqID);
                await _curveZqRepository.DeleteManyAsync(oldlist);
            }
            else
            {
                //新增计算
                if (flagSaveas || input.CalculationCurveZqID == Guid.Empty || input.CalculationCurveZqID == null)
                {
                    // A new group calculation is created for save-as or when no group exists yet;
                    // its SchemeName starts unset, so on save-as it holds only the suffix.
                    var caldto = new CalculationDto();
                    caldto.CalculationLabel = "水位流量关系";
                    caldto.CalculationType = nameof(DischargeCapacityResult);
                    if (flagSaveas) caldto.SchemeName += "-副本";
                    var calitem = await _commonAppService.SaveCalculation(caldto);
                    // After this branch every row is retagged with the group Id and given an empty
                    // Id, so InsertManyAsync adds them as new rows.
                    input.CalculationCurveZqID = calitem.Id;
                }
                else
                {
                    //删除原有子项
                    var oldlist = await _curveZqRepository.GetListAsync(x => x.CalculationID == input.CalculationCurveZqID);
                    await _curveZqRepository.DeleteManyAsync(oldlist);
                }
                //置ID
                foreach (var zq in input.CurveZqList) { zq.CalculationID = input.CalculationCurveZqID; zq.Id = Guid.Empty; }
            }
            //新增
            await _curveZqRepository.InsertManyAsync(ObjectMapper.Map<List<CurveZqDto>, List<CurveZq>>(input.CurveZqList));
        }

        //保存/新增
        if (flagSaveas || input.Id == Guid.Empty)
        {
            // Clearing the Id makes save-as insert a new main entity rather than overwrite the
            // source; the generated Id is written back to the input.
            input.Id = Guid.Empty;
            //新建，直接存
            var item = ObjectMapper.Map<DischargeCapacityDto, DischargeCapacity>(input);
            var saveitem = await _repository.InsertAsync(item);
            //返回ID
            input.Id = saveitem.Id;
        }
        else
        {
            //更改
            var item = await _repository.GetAsync(input.Id);
            // GetAsync throws if the Id does not exist; the DTO is mapped onto the loaded entity
            // before updating.
            ObjectMapper.Map(input, item);
            await _repository.UpdateAsync(item);
        }
        // The caller gets back its own input, updated with the new Ids, not a fresh read from the
        // store.
        return input;
    }
}

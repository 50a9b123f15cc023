/*
 * Adds calculation, import and save operations to the inherited CRUD endpoints for a FloodRounting
 * model. Calculation endpoints map a DTO to the FloodRounting entity, call ForecastFrSub, FRSub or
 * InflowSub on it, and map the result back; the service itself does not store these results. Child
 * lists are not linked to the model by its Id. They are linked by CalculationID values that point
 * to separate calculation records kept through ICommonAppService. SaveModelDtoAsync creates those
 * records before inserting rows under them, and GetAsync reads the lists back by the same IDs.
 */
using AutoMapper.Internal.Mappers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Sylavex.EngineeringService.Calculations;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.CurveZavs;
using Sylavex.EngineeringService.CurveZavs.Dtos;
using Sylavex.EngineeringService.DischargeCapacitys;
using Sylavex.EngineeringService.DischargeCapacitys.Dtos;
using Sylavex.EngineeringService.FloodRountings.Dtos;
using Sylavex.EngineeringService.StormDesignFloods;
using Sylavex.EngineeringService.StormDesignFloods.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.FloodRountings;
/// <summary>
/// Get, list, create, update and delete come from CrudAppService with a Guid key and are gated by
/// the policy names below.
/// </summary>
public class FloodRountingAppService : CrudAppService<
            FloodRounting,
            FloodRountingDto,
            Guid,
            GetInputDto,
            CreateUpdateFloodRountingDto,
            CreateUpdateFloodRountingDto>,
        IFloodRountingAppService
{
    private readonly IFloodRountingRepository _repository;
    /// <summary>
    /// Rows belong to a model when their CalculationID equals the model's CalculationCurveZavID.
    /// </summary>
    private readonly IRepository<CurveZav> _curveZavRepository;
    private readonly IRepository<CurveZq> _curveZqRepository;
    /// <summary>
    /// Hydrograph rows are matched through CalculationFloodRountingHydrographID, the same way as
    /// the two curve repositories.
    /// </summary>
    private readonly IRepository<FloodRountingHydrograph> _frHydrographRepository;
    /// <summary>
    /// Creates and reads the Calculation records that the model and each child list hang from.
    /// </summary>
    private readonly ICommonAppService _commonAppService;

    /// <summary>
    /// Get and list share one policy, while create, update and delete each have their own;
    /// SaveModelDtoAsync checks create or update directly.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "EngineeringService.FloodRounting";
    protected override string GetListPolicyName { get; set; } = "EngineeringService.FloodRounting";
    protected override string CreatePolicyName { get; set; } = "EngineeringService.FloodRounting.Create";
    protected override string UpdatePolicyName { get; set; } = "EngineeringService.FloodRounting.Update";
    protected override string DeletePolicyName { get; set; } = "EngineeringService.FloodRounting.Delete";

    public FloodRountingAppService(ICommonAppService commonAppService,
        IRepository<CurveZav> curveZavRepository,
        IRepository<CurveZq> curveZqRepository,
        IRepository<FloodRountingHydrograph> frHydrographRepository,
        IFloodRountingRepository repository) : base(repository)
    {
        _repository = repository;
        _curveZavRepository = curveZavRepository;
        _curveZqRepository = curveZqRepository;
        _frHydrographRepository = frHydrographRepository;
        _commonAppService = commonAppService;
    }

    /// <summary>
    /// Nothing is loaded from storage here, so the incoming DTO must already carry every list that
    /// ForecastFrSub needs.
    /// </summary>
    public ActionResult<List<StormFloodRountingGraphDto>?> ForecastCal(FloodRountingDto dto)
    {
        var model = ObjectMapper.Map<FloodRountingDto, FloodRounting>(dto);

        var outputList = model.ForecastFrSub();

        return ObjectMapper.Map<List<StormFloodRountingGraph>, List<StormFloodRountingGraphDto>>(outputList);

    }
    public async Task<FloodRountingDto> GetByCalculationID(Guid calId)
    {
        // The first model with this CalculationID is taken without any ordering, so if several
        // match, which one is returned is not fixed.
        var item = (await _repository.GetQueryableAsync()).Where(x => x.CalculationID == calId).FirstOrDefault();
        if (item == null) return null;
        // Reloads through GetAsync so the child lists and the Calculation are filled in; this also
        // runs the get policy check.
        return await GetAsync(item.Id);
    }
    public override async Task<FloodRountingDto> GetAsync(Guid id)
    {
        // Unlike the base implementation, a missing id returns null instead of throwing, and
        // CalById depends on that null.
        await CheckGetPolicyAsync();
        var item = await _repository.FindAsync(id);
        if (item == null) return null;
        // Each list is fetched by the calculation ID stored on the model and sorted by Z, or by
        // Rksj for the hydrograph, so the order does not depend on insert order.
        item.FrZvList = (await _curveZavRepository.GetListAsync(x => x.CalculationID == item.CalculationCurveZavID)).OrderBy(x => x.Z).ToList();
        item.FrZqList = (await _curveZqRepository.GetListAsync(x => x.CalculationID == item.CalculationCurveZqID)).OrderBy(x => x.Z).ToList();
        item.FrHgList = (await _frHydrographRepository.GetListAsync(x => x.CalculationID == item.CalculationFloodRountingHydrographID)).OrderBy(x => x.Rksj).ToList();
        var dto = ObjectMapper.Map<FloodRounting, FloodRountingDto>(item);
        // The Calculation is attached after mapping, so the entity-to-DTO map cannot overwrite it.
        dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID);
        return dto;
    }
    public FloodRountingDto ImportFromUpload(List<IFormFile> files)
    {
        string modelName = "FloodRounting";
        FloodRountingDto? dto = new FloodRountingDto();
        // The hydrograph and process file names also contain "FloodRounting", so they are excluded
        // here; for example, "FloodRountingHydrograph.txt" is skipped and picked up further down.
        var upload = files.Where(x => x.FileName.Contains(modelName) && !x.FileName.Contains("FloodRountingHydrograph") && !x.FileName.Contains("FloodRountingProcess")).FirstOrDefault();
        if (upload == null) return null;
        // Only the first record parsed from the main file is used, and the method returns null if
        // none parses.
        dto = ClassLibrary.SylavexClassLibrary.ImportDataFromUploadTxt(upload, dto.GetType().GetTypeInfo()).OfType<FloodRountingDto>().FirstOrDefault();
        if (dto == null) return null;

        string CalculationType = "CurveZav";
        // Each child list comes from the first file whose name contains the type name; if no file
        // matches, the list keeps whatever the main record gave it.
        upload = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
        if (upload != null) dto.FrZvList = ClassLibrary.SylavexClassLibrary.ImportDataFromUploadTxt(upload, typeof(CurveZavDto).GetTypeInfo()).OfType<CurveZavDto>().ToList();

        CalculationType = "CurveZq";
        upload = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
        if (upload != null) dto.FrZqList = ClassLibrary.SylavexClassLibrary.ImportDataFromUploadTxt(upload, typeof(CurveZqDto).GetTypeInfo()).OfType<CurveZqDto>().ToList();

        CalculationType = "FloodRountingHydrograph";
        upload = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
        if (upload != null) dto.FrHgList = ClassLibrary.SylavexClassLibrary.ImportDataFromUploadTxt(upload, typeof(FloodRountingHydrographDto).GetTypeInfo()).OfType<FloodRountingHydrographDto>().ToList();

        CalculationType = "FloodRountingProcess";
        upload = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
        if (upload != null) dto.FrProcessList = ClassLibrary.SylavexClassLibrary.ImportDataFromUploadTxt(upload, typeof(FloodRountingProcessDto).GetTypeInfo()).OfType<FloodRountingProcessDto>().ToList();

        // The round trip through the entity returns the DTO in the shape that the entity mapping
        // produces; nothing is saved.
        var map = ObjectMapper.Map<FloodRountingDto, FloodRounting>(dto);
        dto = ObjectMapper.Map<FloodRounting, FloodRountingDto>(map);

        return dto;
    }
    /// <summary>
    /// FRSub changes the mapped entity in place, and its results are read back by mapping the
    /// entity to a fresh DTO.
    /// </summary>
    public ActionResult<FloodRountingDto?> Cal(FloodRountingDto dto)
    {
        var map = ObjectMapper.Map<FloodRountingDto, FloodRounting>(dto);
        map.FRSub();
        dto = ObjectMapper.Map<FloodRounting, FloodRountingDto>(map);
        return dto;

    }
    /// <summary>
    /// Runs the same calculation as Cal, but on the stored model with its sorted child lists; the
    /// result is returned and not saved.
    /// </summary>
    public async Task<FloodRountingDto?> CalById(Guid id)
    {
        var dto = await GetAsync(id);
        // GetAsync returns null rather than throwing, so the not-found error is raised here.
        if (dto == null) throw new EntityNotFoundException(typeof(FloodRounting), id);
        var model = ObjectMapper.Map<FloodRountingDto, FloodRounting>(dto);
        model.FRSub();

        dto = ObjectMapper.Map<FloodRounting, FloodRountingDto>(model);
        return dto;

    }
    /// <summary>
    /// Returns InflowSub's output list and not the model, so the input's other fields are not
    /// echoed back.
    /// </summary>
    public ActionResult<List<FloodRountingDataArrayDto>> InflowSubCal(FloodRountingDto dto)
    {
        var model = ObjectMapper.Map<FloodRountingDto, FloodRounting>(dto);

        var outputList = model.InflowSub();

        var outputDto = ObjectMapper.Map<List<FloodRountingDataArray>, List<FloodRountingDataArrayDto>>(outputList);

        return outputDto;
    }
    /// <summary>
    /// Works like ImportFromUpload but with no main record and no hydrograph file, so every other
    /// DTO field keeps its default before InflowSub runs.
    /// </summary>
    public List<FloodRountingDataArrayDto> InflowTest(List<IFormFile> files)
    {
        FloodRountingDto? dto = new FloodRountingDto();

        string CalculationType = "CurveZav";
        var upload = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
        if (upload != null) dto.FrZvList = ClassLibrary.SylavexClassLibrary.ImportDataFromUploadTxt(upload, typeof(CurveZavDto).GetTypeInfo()).OfType<CurveZavDto>().ToList();

        CalculationType = "CurveZq";
        upload = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
        if (upload != null) dto.FrZqList = ClassLibrary.SylavexClassLibrary.ImportDataFromUploadTxt(upload, typeof(CurveZqDto).GetTypeInfo()).OfType<CurveZqDto>().ToList();

        CalculationType = "FloodRountingProcess";
        upload = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
        if (upload != null) dto.FrProcessList = ClassLibrary.SylavexClassLibrary.ImportDataFromUploadTxt(upload, typeof(FloodRountingProcessDto).GetTypeInfo()).OfType<FloodRountingProcessDto>().ToList();


        var map = ObjectMapper.Map<FloodRountingDto, FloodRounting>(dto);
        var outputList = map.InflowSub();

        var outputDto = ObjectMapper.Map<List<FloodRountingDataArray>, List<FloodRountingDataArrayDto>>(outputList);
        return outputDto;
    }
    /// <summary>
    /// 保存模型到数据库，FrHgList 可以不保存
    /// </summary>
    /// <param name="input">模型输入参数</param>
    /// <param name="flagSaveas">是否另存为，会生成新Calucation 和新model </param>
    /// <returns></returns>
    public async Task<FloodRountingDto> SaveModelDtoAsync(FloodRountingDto input, bool flagSaveas = false)
    {
        // A save-as, or an input with an empty Id, needs the create policy; anything else needs
        // the update policy.
        await (flagSaveas || input.Id == Guid.Empty ? CheckCreatePolicyAsync() : CheckUpdatePolicyAsync());
        if (input.Calculation == null) input.Calculation = new CalculationDto();
        //另存为创建新的Calculation
        if (flagSaveas && input.CalculationID != null)
        {
            // The model's Calculation is copied only when CalculationID is set: the suffix "-副本"
            // is appended and the Id is cleared so SaveCalculation creates a new record.
            input.Calculation.SchemeName += "-副本";
            input.Calculation.Id = Guid.Empty;//置空后会是新id
        }
        input.Calculation.CalculationLabel = "调洪演算";
        input.Calculation.CalculationType = "FloodRounting";
        input.Calculation = await _commonAppService.SaveCalculation(input.Calculation);
        // Must run before the child lists are saved, because the model row stores this ID.
        input.CalculationID = input.Calculation.Id;

        // 添加 FrZvList 关联Calcullation,调用的保存基础数据的服务接口，无返回值。
        if (input.FrZvList != null && input.FrZvList.Count > 0 && input.FrZvList[0].CalculationID == Guid.Empty)
        {
            // Rows are inserted only when the first row has an empty CalculationID, which marks
            // the list as new; rows that are already linked are neither inserted nor updated. A
            // calculation record is created only when the model has none.
            if (input.CalculationCurveZavID == Guid.Empty || input.CalculationCurveZavID == null)
            {
                CalculationDto caldto = new CalculationDto();
                caldto.CalculationLabel = "水位库容关系";
                caldto.CalculationType = "CurveZav";
                // This is a fresh DTO, so if SchemeName starts as null, null + "-副本" gives just
                // "-副本".
                if (flagSaveas) caldto.SchemeName += "-副本";
                var calitem = await _commonAppService.SaveCalculation(caldto);
                input.CalculationCurveZavID = calitem.Id;
            }
            // Every row is linked to this ID, including an existing one that was kept, so new rows
            // join any rows already stored under it.
            foreach (var zv in input.FrZvList) zv.CalculationID = input.CalculationCurveZavID;
            await _curveZavRepository.InsertManyAsync(ObjectMapper.Map<List<CurveZavDto>, List<CurveZav>>(input.FrZvList));
        }
        // 添加 FrZqList 关联Calcullation,调用的保存基础数据的服务接口，无返回值。
        if (input.FrZqList != null && input.FrZqList.Count > 0 && input.FrZqList[0].CalculationID == Guid.Empty)
        {
            // Same rule as the CurveZav list: a new list needs an empty CalculationID on its first
            // row, and a record is created only if the model has no ID.
            if (input.CalculationCurveZqID == Guid.Empty || input.CalculationCurveZqID == null)
            {
                CalculationDto caldto = new CalculationDto();
                caldto.CalculationLabel = "水位泄量关系";
                caldto.CalculationType = "CurveZq";
                if (flagSaveas) caldto.SchemeName += "-副本";
                var calitem = await _commonAppService.SaveCalculation(caldto);
                input.CalculationCurveZqID = calitem.Id;
            }
            foreach (var zq in input.FrZqList) zq.CalculationID = input.CalculationCurveZqID;
            await _curveZqRepository.InsertManyAsync(ObjectMapper.Map<List<CurveZqDto>, List<CurveZq>>(input.FrZqList));
        }
        // 添加 FrHgList 关联Calcullation,调用的保存基础数据的服务接口，无返回值。
        if (input.FrHgList != null && input.FrHgList.Count > 0 && input.FrHgList[0].CalculationID == Guid.Empty)
        {
            // The hydrograph list follows the same rule and may be absent; the model is saved
            // without it.
            if (input.CalculationFloodRountingHydrographID == Guid.Empty || input.CalculationFloodRountingHydrographID == null)
            {
                CalculationDto caldto = new CalculationDto();
                caldto.CalculationLabel = "洪水过程";
                caldto.CalculationType = "FloodRountingHydrograph";
                if (flagSaveas) caldto.SchemeName += "-副本";
                var calitem = await _commonAppService.SaveCalculation(caldto);
                input.CalculationFloodRountingHydrographID = calitem.Id;
            }
            foreach (var hg in input.FrHgList) hg.CalculationID = input.CalculationFloodRountingHydrographID;
            await _frHydrographRepository.InsertManyAsync(ObjectMapper.Map<List<FloodRountingHydrographDto>, List<FloodRountingHydrograph>>(input.FrHgList));
        }

        //另存为或添加时会插入新纪录,主键列是guid时进行操作保存
        if (flagSaveas || input.Id == Guid.Empty)
        {
            // Clearing the Id makes the repository insert a new row even for a save-as of a stored
            // model; the generated Id is copied back below.
            input.Id = Guid.Empty;
            var addModel = ObjectMapper.Map<FloodRountingDto, FloodRounting>(input);
            var saveitem = await _repository.InsertAsync(addModel);
            input.Id = saveitem.Id;
        }
        else
        {
            // Loads the stored entity and maps the input over it, so the repository's GetAsync
            // throws if the Id no longer exists.
            var updateModel = await _repository.GetAsync(input.Id);
            ObjectMapper.Map(input, updateModel);

            await _repository.UpdateAsync(updateModel);
        }
        // Returns the input with its new IDs filled in, not a reloaded copy of the entity.
        return input;
    }

}

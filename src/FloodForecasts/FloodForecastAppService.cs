/*
 * Provides CRUD, text-file import and forecast calculation for flood forecast records, with
 * permission checks through the policy names below. GetAsync builds a full record from three
 * sources: the forecast row, two curve tables keyed by their own calculation ids, and the owning
 * calculation from the common service. Cal and CalById run the same two-stage pipeline: the record
 * is mapped to a storm design flood, its ForecastSub graphs feed a flood routing, and the
 * ForecastFrSub result is stored on the record. SaveModelDtoAsync saves in a fixed order: the
 * calculation first, then any new curve points, then the forecast row.
 */
using Microsoft.AspNetCore.Authorization;
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.CurveZavs;
using Sylavex.EngineeringService.CurveZavs.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.DischargeCapacitys;
using Sylavex.EngineeringService.DischargeCapacitys.Dtos;
using Sylavex.EngineeringService.FloodForecasts.Dtos;
using Sylavex.EngineeringService.FloodRountings;
using Sylavex.EngineeringService.StormDesignFloods;
using Sylavex.EngineeringService.StormDesignFloods.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Services;
using Volo.Abp.AutoMapper;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
namespace Sylavex.EngineeringService.FloodForecasts;

public class FloodForecastAppService : CrudAppService<
    FloodForecast,
    FloodForecastDto,
    Guid,
    GetInputDto,
    CreateUpdateFloodForecastDto,
    CreateUpdateFloodForecastDto>,
    IFloodForecastAppService
{
    /// <summary>
    /// Reads and listing share one policy, while create, update and delete each have their own, so
    /// a caller can view records without being allowed to change them.
    /// </summary>
    protected override string? GetPolicyName { get; set; } = "EngineeringService.FloodForecast";
    protected override string? GetListPolicyName { get; set; } = "EngineeringService.FloodForecast";
    protected override string? CreatePolicyName { get; set; } = "EngineeringService.FloodForecast.Create";
    protected override string? UpdatePolicyName { get; set; } = "EngineeringService.FloodForecast.Update";
    protected override string? DeletePolicyName { get; set; } = "EngineeringService.FloodForecast.Delete";
    /// <summary>
    /// Kept alongside the base repository so the methods below can call FindAsync with details
    /// included and query by CalculationID.
    /// </summary>
    private readonly IFloodForecastRepository _repository;

    private readonly IRepository<CurveZav> _curveZavRepository;
    private readonly IRepository<CurveZq> _curveZqRepository;
    private readonly IRepository<FloodRountingHydrograph> _frHydrographRepository;
    private readonly ICommonAppService _commonAppService;
    public FloodForecastAppService(ICommonAppService commonAppService,
        IRepository<CurveZav> curveZavRepository,
        IRepository<CurveZq> curveZqRepository,
         IRepository<FloodRountingHydrograph> frHydrographRepository,
        IFloodForecastRepository repository) : base(repository)
    {
        _repository = repository;
        _curveZavRepository = curveZavRepository;
        _curveZqRepository = curveZqRepository;
        _frHydrographRepository = frHydrographRepository;
        _commonAppService = commonAppService;
    }

    public async Task<FloodForecastDto?> GetByCalculationID(Guid calId)
    {
        // Takes the first forecast tied to the calculation, then reuses GetAsync so the result
        // gets the same policy check, curves and calculation.
        var item = (await _repository.GetQueryableAsync()).Where(x => x.CalculationID == calId).FirstOrDefault();
        if (item == null) return null;

        return await GetAsync(item.Id);
    }
    public override async Task<FloodForecastDto> GetAsync(Guid id)
    {
        await CheckGetPolicyAsync();

        // The second argument asks for details to be included; a missing id returns null instead
        // of throwing.
        var item = await _repository.FindAsync(id, true);
        if (item == null) return null;

        // Curve points are stored under their own calculation ids rather than the forecast id, and
        // are sorted by elevation ascending; for example, points with Z 120, 100, 110 come back as
        // 100, 110, 120.
        item.FrZvList = (await _curveZavRepository.GetListAsync(x => x.CalculationID == item.CalculationCurveZavID))!.OrderBy(x => x.Z).ToList();
        item.FrZqList = (await _curveZqRepository.GetListAsync(x => x.CalculationID == item.CalculationCurveZqID))!.OrderBy(x => x.Z).ToList();
        var dto = ObjectMapper.Map<FloodForecast, FloodForecastDto>(item);
        dto.Calculation = await _commonAppService.GetCalculation((Guid)item.CalculationID);
        return dto;
    }
    public FloodForecastDto importFromUpload(List<IFormFile> files)
    {
        var CalculationType = string.Empty;
        var modelName = "FloodForecast";
        var dto = new FloodForecastDto();
        // Files are picked by a substring of their name, and the first match wins; the forecast
        // file is required, and without it, or if it parses to no row, the method returns null.
        var file = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault();
        if (file == null) return null;

        dto = SylavexClassLibrary.ImportDataFromUploadTxt(file, dto.GetType().GetTypeInfo()).OfType<FloodForecastDto>().FirstOrDefault();
        if (dto == null) return null;
        CalculationType = "CurveZav";
        // The two curve files are optional; when one is absent, that list keeps whatever the
        // parsed forecast row holds.
        file = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
        if (file != null) dto.FrZvList = SylavexClassLibrary.ImportDataFromUploadTxt(file, typeof(CurveZavDto).GetTypeInfo()).OfType<CurveZavDto>().ToList();
        CalculationType = "CurveZq";
        file = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
        if (file != null) dto.FrZqList = SylavexClassLibrary.ImportDataFromUploadTxt(file, typeof(CurveZqDto).GetTypeInfo()).OfType<CurveZqDto>().ToList();

        return dto;
    }

    public ActionResult<FloodForecastDto>? Cal(FloodForecastDto dto)
    {
        // Runs entirely in memory: nothing is read from or written to the repositories, so unsaved
        // edits can be calculated.
        var item = ObjectMapper.Map<FloodForecastDto, FloodForecast>(dto);

        var sdf = ObjectMapper.Map<FloodForecast, StormDesignFlood>(item);

        // The storm stage's graphs become the routing stage's input, so ForecastSub must run
        // before ForecastFrSub.
        var sfrgList = sdf.ForecastSub();
        ObjectMapper.Map<List<StormFloodRountingGraph>, List<StormFloodRountingGraphDto>>(sfrgList);
        var fr = ObjectMapper.Map<FloodForecast, FloodRounting>(item);
        fr.SfrgList = sfrgList;
        item.SfrgList = fr.ForecastFrSub();
        dto = ObjectMapper.Map<FloodForecast, FloodForecastDto>(item);
        return dto;
    }

    public async Task<FloodForecastDto?> CalById(Guid id)
    {
        // Loads the stored record through GetAsync so the curves and calculation are present
        // before the same pipeline as Cal runs; the result is not saved.
        var dto = await GetAsync(id);
        if (dto == null) return null;

        var model = ObjectMapper.Map<FloodForecastDto, FloodForecast>(dto);

        var sdf = ObjectMapper.Map<FloodForecast, StormDesignFlood>(model);

        var sfrgList = sdf.ForecastSub();
        ObjectMapper.Map<List<StormFloodRountingGraph>, List<StormFloodRountingGraphDto>>(sfrgList);
        var fr = ObjectMapper.Map<FloodForecast, FloodRounting>(model);
        fr.SfrgList = sfrgList;
        model.SfrgList = fr.ForecastFrSub();
        dto = ObjectMapper.Map<FloodForecast, FloodForecastDto>(model);
        return dto;
    }

    public async Task<FloodForecastDto> SaveModelDtoAsync(FloodForecastDto input, bool flagSaveas = false)
    {
        // A save-as, or an input with an empty Id, counts as a creation and needs the create
        // policy; anything else needs the update policy.
        if (flagSaveas || input.Id == Guid.Empty)
        {
            await CheckCreatePolicyAsync();
        }
        else
        {
            await CheckUpdatePolicyAsync();
        }

        if (input.Calculation == null) input.Calculation = new Calculations.Dtos.CalculationDto();

        // On save-as of a record that already has a calculation, the scheme name gets a suffix and
        // the Id is cleared, so the copy is passed on with an empty Id, as a new calculation is.
        if (flagSaveas && input.CalculationID != null)
        {
            input.Calculation.SchemeName += "-副本";
            input.Calculation.Id = Guid.Empty;
        }
        input.Calculation.CalculationLabel = "洪水预报";
        input.Calculation.CalculationType = "FloodForecast";
        input.Calculation = await _commonAppService.SaveCalculation(input.Calculation);
        // The forecast is linked to whatever calculation the service returns, so this must run
        // before the row is inserted or updated.
        input.CalculationID = input.Calculation.Id;

        // Only the first point's CalculationID is checked: points loaded through GetAsync carry
        // their owner's id and are not inserted again, while freshly imported points have an empty
        // id and are.
        if (input.FrZvList != null && input.FrZvList.Count > 0 && input.FrZvList[0].CalculationID == Guid.Empty)
        {
            // A curve calculation is created only when the forecast has none yet; otherwise new
            // points join the existing one.
            if (input.CalculationCurveZavID == Guid.Empty || input.CalculationCurveZavID == null)
            {
                var caldto = new Sylavex.EngineeringService.Calculations.Dtos.CalculationDto();
                caldto.CalculationLabel = "水位库容关系";
                caldto.CalculationType = "CurveZav";
                var calitem = await _commonAppService.SaveCalculation(caldto);
                input.CalculationCurveZavID = calitem.Id;

            }
            foreach (var zv in input.FrZvList) zv.CalculationID = input.CalculationCurveZavID;
            // With autoSave false, the inserts are flushed with the unit of work, not immediately.
            await _curveZavRepository.InsertManyAsync(ObjectMapper.Map<List<CurveZavDto>, List<CurveZav>>(input.FrZvList), false);

        }
        if (input.FrZqList != null && input.FrZqList.Count > 0 && input.FrZqList[0].CalculationID == Guid.Empty)
        {
            if (input.CalculationCurveZqID == Guid.Empty || input.CalculationCurveZqID == null)
            {
                var caldto = new Sylavex.EngineeringService.Calculations.Dtos.CalculationDto();
                caldto.CalculationLabel = "水位泄量关系";
                caldto.CalculationType = "CurveZq";
                if (flagSaveas) caldto.SchemeName += "-副本";
                var calitem = await _commonAppService.SaveCalculation(caldto);
                input.CalculationCurveZqID = calitem.Id;

            }
            foreach (var zq in input.FrZqList) zq.CalculationID = input.CalculationCurveZqID;
            await _curveZqRepository.InsertManyAsync(ObjectMapper.Map<List<CurveZqDto>, List<CurveZq>>(input.FrZqList), false);

        }
        if (flagSaveas || input.Id == Guid.Empty)
        {
            // Clearing the Id on save-as makes the insert create a new row, and the stored
            // entity's Id is copied back so the returned input points at it.
            input.Id = Guid.Empty;
            var item = ObjectMapper.Map<FloodForecastDto, FloodForecast>(input);
            var saveitem = await _repository.InsertAsync(item, false);
            input.Id = saveitem.Id;
        }
        else
        {
            // An update loads the tracked entity with details and maps the input onto it, rather
            // than attaching a new object.
            var item = await _repository.GetAsync(input.Id, true);
            ObjectMapper.Map(input, item);
            await _repository.UpdateAsync(item, false);

        }

       
        return input;
    }
}

/*
 * Serves the runoff annual regulation records: standard create, read, update and delete
 * operations, plus import, calculation and save operations. Each ProfitingRegulation links through
 * separate calculation IDs to a general calculation header, a set of ProfitingRegulationResult
 * rows and a set of CurveZav rows. GetAsync loads the entity, attaches both child sets sorted,
 * maps the entity to a DTO and adds the header. ImportFromUpload builds a DTO from text files
 * chosen by file name. Cal and CalById run PrSub on a mapped entity and return the result without
 * storing it. SaveModelDtoAsync stores the header, then the child sets, then inserts or updates
 * the main entity, with a save-as mode that forces new records.
 */
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.Calculations.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.CurveZavs;
using Sylavex.EngineeringService.CurveZavs.Dtos;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.ObjectMapping;
using Sylavex.EngineeringService.ProfitingRegulations.Dtos;

namespace Sylavex.EngineeringService.ProfitingRegulations;

/// <summary>
/// The same repository is handed to the base CRUD service, and the policy names below gate its
/// operations.
/// </summary>
public class ProfitingRegulationAppService(ICommonAppService commonAppService, IRepository<CurveZav> curveZavRepository,
    IRepository<ProfitingRegulationResult> profitingRegulationResultRepository,IProfitingRegulationRepository repository) 
    : CrudAppService<ProfitingRegulation, ProfitingRegulationDto, Guid, GetInputDto, CreateUpdateProfitingRegulationDto, CreateUpdateProfitingRegulationDto>(repository)
    , IProfitingRegulationAppService
{
    #region 注入
    /// <summary>
    /// Kept for queries and lookups that the base class does not expose.
    /// </summary>
    private readonly IProfitingRegulationRepository _repository = repository;
    private readonly IRepository<CurveZav> _curveZavRepository = curveZavRepository;
    private readonly IRepository<ProfitingRegulationResult> _profitingRegulationResultRepository = profitingRegulationResultRepository;
    private readonly ICommonAppService _commonAppService = commonAppService;

    #endregion 注入
    #region  权限注入

    /// <summary>
    /// Reading and listing share the base policy, while create, update and delete each need their
    /// own sub-policy; SaveModelDtoAsync checks the create and update ones itself.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "EngineeringService.ProfitingRegulation";
    protected override string GetListPolicyName { get; set; } = "EngineeringService.ProfitingRegulation";
    protected override string CreatePolicyName { get; set; } = "EngineeringService.ProfitingRegulation.Create";
    protected override string UpdatePolicyName { get; set; } = "EngineeringService.ProfitingRegulation.Update";
    protected override string DeletePolicyName { get; set; } = "EngineeringService.ProfitingRegulation.Delete";

    #endregion  权限注入

    /// <summary>
    /// Finds a record by its CalculationID and goes through GetAsync, so that the policy check and
    /// the child lists apply here too; it returns null when nothing matches.
    /// </summary>
    public async Task<ProfitingRegulationDto> GetByCalculationID(Guid calId)
    {
        var item =(await _repository.GetQueryableAsync().ConfigureAwait(false)).Where(x=>x.CalculationID==calId).FirstOrDefault();
        if (item == null)
            return null;
        return  await GetAsync(item.Id).ConfigureAwait(false);
    }
    public override async Task<ProfitingRegulationDto> GetAsync(Guid id)
    {
        await CheckGetPolicyAsync().ConfigureAwait(false);
        var item = await _repository.FindAsync(id).ConfigureAwait(false);
        if (item == null)
            return null;

        // Child rows are matched on the entity's link IDs, not on its own Id. Results are sorted
        // by Sksd and curve points by Z. They are set on the entity before mapping so that the
        // mapper carries them into the DTO.
        item.PrrList = (await _profitingRegulationResultRepository.GetListAsync(x => x.CalculationID == item.CalculationProfitingRegulationResultID).ConfigureAwait(false)).OrderBy(x => x.Sksd).ToList();
        item.ZavList = (await _curveZavRepository.GetListAsync(x => x.CalculationID == item.CalculationCurveZavID).ConfigureAwait(false)).OrderBy(x => x.Z).ToList();
        var dto = ObjectMapper.Map<ProfitingRegulation, ProfitingRegulationDto>(item);
        // The header is fetched separately and set after mapping, so the mapper never fills it.
        dto.Calculation=await _commonAppService.GetCalculation(item.CalculationID).ConfigureAwait(false);
        return dto;
    }


    /// <summary>
    /// Files are chosen by substring of their name. The main file must contain
    /// "ProfitingRegulation" but not "ProfitingRegulationResult", because a result file name also
    /// contains the first word. For example, with "ProfitingRegulation.txt" and
    /// "ProfitingRegulationResult.txt", the first becomes the main record and the second fills
    /// PrrList.
    /// </summary>
    public ProfitingRegulationDto ImportFromUpload(List<IFormFile> files)
    {
        string modelName = "ProfitingRegulation";
        var dto = new ProfitingRegulationDto();
        var file = files.Where(x => x.FileName.Contains(modelName) && !x.FileName.Contains("ProfitingRegulationResult")).FirstOrDefault();
        if (file == null)
            return null;
        // The empty DTO only supplies the target type. Only the first parsed object is kept, and
        // the method returns null when the file yields none.
        dto = SylavexClassLibrary.ImportDataFromUploadTxt(file, dto.GetType().GetTypeInfo()).OfType<ProfitingRegulationDto>().FirstOrDefault();
        if (dto == null)
            return null;
        string CalculationType = "ProfitingRegulationResult";
        file = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
        // A missing result or curve file is not an error; the matching list is simply left unset.
        if (file != null)
            dto.PrrList = SylavexClassLibrary.ImportDataFromUploadTxt(file, typeof(ProfitingRegulationResultDto).GetTypeInfo()).OfType<ProfitingRegulationResultDto>().ToList();
        CalculationType = "CurveZav";
        file = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
        if (file != null)
            dto.ZavList = SylavexClassLibrary.ImportDataFromUploadTxt(file, typeof(CurveZavDto).GetTypeInfo()).OfType<CurveZavDto>().ToList();
        // The round trip through the entity applies the entity mapping rules to the imported data;
        // nothing is saved.
        var item = base.ObjectMapper.Map<ProfitingRegulationDto, ProfitingRegulation>(dto);
        dto = base.ObjectMapper.Map<ProfitingRegulation, ProfitingRegulationDto>(item);

        return dto;
    }

    public ActionResult<ProfitingRegulationDto> Cal(ProfitingRegulationDto dto)
    {
        // PrSub works on the entity, so the DTO is mapped both ways around it and the outcome is
        // not persisted.
        var model = base.ObjectMapper.Map<ProfitingRegulationDto, ProfitingRegulation>(dto);
        model.PrSub();
        dto = base.ObjectMapper.Map<ProfitingRegulation, ProfitingRegulationDto>(model);
        return dto;
    }
    public async Task<ProfitingRegulationDto> CalById(Guid id)
    {
        // Loads the stored record with its sorted child lists before calculating; the result is
        // returned, not saved.
        ProfitingRegulationDto dto = await GetAsync(id).ConfigureAwait(false);
        if (dto == null) throw new EntityNotFoundException(typeof(ProfitingRegulation), id);
        var model = ObjectMapper.Map<ProfitingRegulationDto, ProfitingRegulation>(dto);
        model.PrSub();
        dto = ObjectMapper.Map<ProfitingRegulation, ProfitingRegulationDto>(model);
        return dto;
    }

    /// <summary>
    /// 用Dto保存数据并返回
    /// </summary>
    /// <param name="input">视图模型</param>
    /// <param name="flagSaveas">是否作为副本保存</param>
    /// <returns>返回视图模型</returns>
    public async Task<ProfitingRegulationDto> SaveModelDtoAsync(ProfitingRegulationDto input,bool flagSaveas=false)
    {
        // The create policy applies when saving as a copy or when there is no Id yet; otherwise
        // the update policy applies.
        await (flagSaveas || input.Id == System.Guid.Empty ? CheckCreatePolicyAsync() : CheckUpdatePolicyAsync()).ConfigureAwait(false);
        if (input.Calculation == null)
            input.Calculation = new CalculationDto();
        //如果是副本保存计算方案
        if(flagSaveas && input.CalculationID != null)
        {
            //计算方案副本
            input.Calculation.SchemeName = input.Calculation.SchemeName + "-副本";
            //新计算方案设置空guid
            input.Calculation.Id = System.Guid.Empty;
        }
        // The label and type are rewritten on every save. The saved header's Id becomes the
        // record's CalculationID.
        input.Calculation.CalculationLabel = "径流年调节计算";
        input.Calculation.CalculationType = "ProfitingRegulation";
        input.Calculation = await _commonAppService.SaveCalculation(input.Calculation).ConfigureAwait(false);
        input.CalculationID = input.Calculation.Id;

        #region 判断特征曲线
        // A null or empty PrrList leaves the stored result rows untouched.
        if (input.PrrList != null && input.PrrList.Count > 0)
        {

            // The first row's CalculationID decides the branch. If it is set and this is not a
            // save-as, the rows stored under the current link are deleted, and the incoming rows
            // get empty Ids so that they are inserted again while keeping their CalculationID.
            if (input.PrrList[0].CalculationID != System.Guid.Empty && !flagSaveas)
            {//更新特征曲线
                var oldlist = await _profitingRegulationResultRepository.GetListAsync(x => x.CalculationID == input.CalculationProfitingRegulationResultID).ConfigureAwait(false);
                await _profitingRegulationResultRepository.DeleteManyAsync(oldlist).ConfigureAwait(false);

                foreach (var prr in input.PrrList)
                    prr.Id = System.Guid.Empty;
            }
            else
            {
                //如果是新建或作为副本保存，新建计算方案
                if (flagSaveas || input.CalculationProfitingRegulationResultID == System.Guid.Empty || input.CalculationProfitingRegulationResultID == null)
                {
                    // A new header for the result set is created when saving as a copy or when no
                    // link exists yet.
                    var caldto = new CalculationDto();
                    caldto.CalculationLabel = "径流年调节结果";
                    caldto.CalculationType = "ProfitingRegulationResult";
                    //计算方案副本
                    if (flagSaveas)
                        caldto.SchemeName = caldto.SchemeName + "-副本";
                    var calitem = await _commonAppService.SaveCalculation(caldto).ConfigureAwait(false);
                    input.CalculationProfitingRegulationResultID = calitem.Id;
                }

                // Every row is moved to the result link and its Id is cleared, so the insert below
                // creates new rows.
                foreach (var prr in input.PrrList)
                { prr.CalculationID = input.CalculationProfitingRegulationResultID; prr.Id = System.Guid.Empty; }
            }

            // Both branches end by inserting the whole list.
            await _profitingRegulationResultRepository.InsertManyAsync(ObjectMapper.Map<List<ProfitingRegulationResultDto>, List<ProfitingRegulationResult>>(input.PrrList)).ConfigureAwait(false);

        }
        #endregion

        #region 判断库容曲线

        // Curve points are written only while no curve link exists. Once a link is set, later
        // edits to ZavList are not stored here, and a save-as copy keeps pointing at the original
        // curve set.
        if (input.ZavList != null && (input.CalculationCurveZavID == System.Guid.Empty || input.CalculationCurveZavID == null))
        {
            var caldto=new CalculationDto();
            caldto.CalculationLabel = "水位库容关系";
            caldto.CalculationType = "CurveZav";
            var calitem=await _commonAppService.SaveCalculation(caldto).ConfigureAwait(false);
            input.CalculationCurveZavID=calitem.Id;
            foreach (var zv in input.ZavList)
                zv.CalculationID = input.CalculationCurveZavID;
            await _curveZavRepository.InsertManyAsync(ObjectMapper.Map<List<CurveZavDto>, List<CurveZav>>(input.ZavList)).ConfigureAwait(false);
        }
        #endregion

        if (flagSaveas|| input.Id == System.Guid.Empty)
        {
            // Clearing the Id makes a save-as insert a new record instead of overwriting the
            // source.
            input.Id = System.Guid.Empty;
            //新增
            var item = ObjectMapper.Map<ProfitingRegulationDto, ProfitingRegulation>(input);
            var saveitem = await _repository.InsertAsync(item).ConfigureAwait(false);
            input.Id = saveitem.Id;
        }
        else
        {//修改
            // Repository GetAsync throws when no record has input.Id; the mapper then copies the
            // input onto the tracked entity.
            var item = await _repository.GetAsync(input.Id).ConfigureAwait(false);
            ObjectMapper.Map(input, item);
            await _repository.UpdateAsync(item).ConfigureAwait(false);
        }
        // Returns the input with its new header, link and record Ids. The child rows keep the
        // empty Ids set above, not the Ids the inserted entities received.
        return input;
    }

}

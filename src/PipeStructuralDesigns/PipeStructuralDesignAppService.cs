/*
 * Application service for pipe structural design records, built on the ABP CRUD base with custom
 * read, import, calculate and save paths. Each record is linked to a shared calculation record
 * through CalculationID, and that link is filled in through ICommonAppService. Reads go through
 * the overridden GetAsync, so the permission check and the attached calculation stay the same
 * whichever lookup is used. Calculation runs on the mapped entity's PsdSub and is then mapped back
 * to a DTO.
 */
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.PipeStructuralDesigns.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Users;
using static Microsoft.AspNetCore.Http.StatusCodes;

namespace Sylavex.EngineeringService.PipeStructuralDesigns
{
    /// <summary>
    /// 管道结构计算
    /// </summary>
    public class PipeStructuralDesignAppService : CrudAppService<
        PipeStructuralDesign,
        PipeStructuralDesignDto, Guid,
        GetInputDto, CreateUpdatePipeStructuralDesignDto, CreateUpdatePipeStructuralDesignDto>,
       IPipeStructuralDesignAppService
    {
        /// <summary>
        ///  仓储
        /// </summary>
        private readonly IPipeStructuralDesignRepository _repository;

        /// <summary>
        /// 共用appservice
        /// </summary>
        private readonly ICommonAppService _commonAppService;

        #region 策略

        /// <summary>
        /// Get and list share one permission name, while create, update and delete each need their
        /// own.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "EngineeringService.PipeStructuralDesign";
        protected override string GetListPolicyName { get; set; } = "EngineeringService.PipeStructuralDesign";
        protected override string CreatePolicyName { get; set; } = "EngineeringService.PipeStructuralDesign.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.PipeStructuralDesign.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.PipeStructuralDesign.Delete";
        #endregion

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="commonAppService"></param>
        /// <param name="repository"></param>
        public PipeStructuralDesignAppService(ICommonAppService commonAppService,
            IPipeStructuralDesignRepository repository)
            : base(repository)
        {
            // The same repository goes to the base class for standard CRUD and is also kept here
            // for the custom queries below.
            _repository = repository;
            _commonAppService = commonAppService;
        }


        /// <summary>
        /// 根据CalID返回对象
        /// </summary>
        public async Task<PipeStructuralDesignDto> GetByCalculationID(Guid calId)
        {
            // Takes the first record with this calculation key and then loads it again by Id, so
            // the get permission is checked and the calculation is attached as in GetAsync.
            var item = (await _repository.GetQueryableAsync().ConfigureAwait(false))
                .Where(x => x.CalculationID == calId).FirstOrDefault();
            if (item == null)
                return null;
            return await GetAsync(item.Id).ConfigureAwait(false);
        }

        /// <summary>
        /// 返回dto并计算
        /// </summary>
        public override async Task<PipeStructuralDesignDto> GetAsync(Guid id)
        {
            // Unlike the usual base behaviour, a missing Id returns null here instead of throwing.
            await CheckGetPolicyAsync().ConfigureAwait(false);
            var item = await _repository.FindAsync(id).ConfigureAwait(false);
            if (item == null)
                return null;
            var dto = ObjectMapper.Map<PipeStructuralDesign, PipeStructuralDesignDto>(item);
            // Attaches the linked calculation record, which the entity mapping alone does not
            // fill.
            dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID).ConfigureAwait(false);
            return dto;
        }

        /// <summary>
        /// 导入
        /// </summary>
        public PipeStructuralDesignDto ImportFromUpload(List<Microsoft.AspNetCore.Http.IFormFile> files)
        {

            string modelName = "PipeStructuralDesign";
            PipeStructuralDesignDto dto = new PipeStructuralDesignDto();
            // Only the first uploaded file whose name contains the model name is read, and the
            // other files are ignored.
            var file = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault();
            if (file == null)
                return null;
            dto = SylavexClassLibrary.ImportDataFromUploadTxt(file, dto.GetType().GetTypeInfo()).OfType<PipeStructuralDesignDto>().FirstOrDefault();
            if (dto == null)
                return null;
            // Maps the parsed DTO to the entity and back, so the caller gets what the two mappings
            // produce, not the parsed object itself.
            var model = ObjectMapper.Map<PipeStructuralDesignDto, PipeStructuralDesign>(dto);
            dto = ObjectMapper.Map<PipeStructuralDesign, PipeStructuralDesignDto>(model);
            return dto;
        }


        /// <summary>
        /// 请求输入管道结构计算参数 返回预测结果
        /// </summary>
        public Microsoft.AspNetCore.Mvc.ActionResult<PipeStructuralDesignDto> Cal(PipeStructuralDesignDto dto)
        {
            // Works on a new entity built from the DTO and saves nothing, so the result exists
            // only in the returned DTO.
            var model = ObjectMapper.Map<PipeStructuralDesignDto, PipeStructuralDesign>(dto);
            model.PsdSub();
            dto = ObjectMapper.Map<PipeStructuralDesign, PipeStructuralDesignDto>(model);
            return dto;
        }
        public async Task<PipeStructuralDesignDto> CalById(Guid id) 
        {
            // Reuses GetAsync, which returns null when the record is missing, so the null is
            // turned into the usual not-found exception.
            var dto = await GetAsync(id).ConfigureAwait(false);
            if (dto == null) throw new EntityNotFoundException(typeof(PipeStructuralDesign), id);
            var model = ObjectMapper.Map<PipeStructuralDesignDto, PipeStructuralDesign>(dto);
            model.PsdSub();
            dto = ObjectMapper.Map<PipeStructuralDesign, PipeStructuralDesignDto>(model);
            return dto;
        }
        /// <summary>
        /// 保存策略
        /// </summary>
        /// <remarks>
        /// 如果ID为空则是新增
        /// 如果传入flagSaveas则强制认定为新增，同时会清空计算表的数据。
        /// </remarks>
        /// <param name="input">要保存的对象</param>
        /// <param name="flagSaveas">是否为另存为操作</param>
        /// <returns>一个保存后的对象</returns>
        public async Task<PipeStructuralDesignDto> SaveModelDtoAsync(PipeStructuralDesignDto input, bool flagSaveas = false)
        {
            // A save-as counts as a create even when an Id is given, so it needs the create
            // permission.
            if (flagSaveas || input.Id == Guid.Empty) await CheckCreatePolicyAsync().ConfigureAwait(false);
            else await CheckUpdatePolicyAsync().ConfigureAwait(false);
            if (input.Calculation == null)
                input.Calculation = new CalculationDto();
            // A save-as only adds the name suffix and clears the calculation Id when a calculation
            // was already linked. Without a link, the calculation keeps its Id as given.
            if (flagSaveas && input.CalculationID.HasValue)//判断是否为另存为操作
            {
                input.Calculation.SchemeName += "-副本";
                input.Calculation.Id = Guid.Empty;
            }
            // The label and type are set on every save, whatever the caller sent.
            input.Calculation.CalculationLabel = "管道结构计算";
            input.Calculation.CalculationType = nameof(PipeStructuralDesign);





            // The calculation is saved before the design record so that its Id can be copied into
            // CalculationID for either insert or update.
            input.Calculation = await _commonAppService.SaveCalculation(input.Calculation).ConfigureAwait(false);
            input.CalculationID = input.Calculation.Id;

            if (flagSaveas || input.Id == Guid.Empty)
            {
                // Clearing the Id makes a save-as insert a new row instead of reusing the source
                // record's key.
                input.Id = Guid.Empty;
                var item = ObjectMapper.Map<PipeStructuralDesignDto, PipeStructuralDesign>(input);
                var saveitem = await _repository.InsertAsync(item).ConfigureAwait(false);
                input.Id = saveitem.Id;
            }
            else
            {
                // The repository's GetAsync throws if the Id is not found, and the DTO is then
                // mapped onto the loaded entity so the existing row is changed in place.
                var item = await _repository.GetAsync(input.Id).ConfigureAwait(false);
                ObjectMapper.Map<PipeStructuralDesignDto, PipeStructuralDesign>(input, item);
                await _repository.UpdateAsync(item).ConfigureAwait(false);
            }
            // The input object is returned with its new Id and calculation link filled in, not
            // reloaded from the store.
            return input;
        }







    }


}

/*
 * Stores and computes crest elevation checks for earth-rock dams on top of the framework's CRUD
 * service, with a permission policy for each operation. Reads load the entity, map it to a DTO and
 * attach its linked calculation record fetched through the common service. Computation maps the
 * DTO to the entity, runs ErDamSub there and maps the result back; CalById first loads a stored
 * record. Saving writes the calculation record first, then inserts or updates the entity using the
 * calculation id that comes back.
 */
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.Calculations;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.EarthRockDamCrestElevations.Dtos;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Linq.Dynamic.Core;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Services;
using Volo.Abp.Identity;

namespace Sylavex.EngineeringService.EarthRockDamCrestElevations
{
    public class EarthRockDamCrestElevationAppService : CrudAppService<EarthRockDamCrestElevation, EarthRockDamCrestElevationDto, Guid, GetInputDto, CreateUpdateEarthRockDamCrestElevationDto, CreateUpdateEarthRockDamCrestElevationDto>,
        IEarthRockDamCrestElevationAppService
    {
        /// <summary>
        /// 获取操作策略名称
        /// </summary>
        protected override string GetPolicyName { get; set; } = "EngineeringService.EarthRockDamCrestElevation";

        /// <summary>
        /// 获取列表的操作策略名称
        /// </summary>
        protected override string GetListPolicyName { get; set; } = "EngineeringService.EarthRockDamCrestElevation";

        /// <summary>
        /// 创建操作策略名称
        /// </summary>
        protected override string CreatePolicyName { get; set; } = "EngineeringService.EarthRockDamCrestElevation.Create";

        /// <summary>
        /// 修改操作策略名称
        /// </summary>
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.EarthRockDamCrestElevation.Update";
        /// <summary>
        /// 删除操作策略名称
        /// </summary>
        protected override string DeletePolicyName { get; set; } = "EngineeringService.EarthRockDamCrestElevation.Delete";

        private readonly IEarthRockDamCrestElevationRepository _repository;
        private readonly CommonAppService _commonAppService;
        /// <summary>
        /// The repository is also handed to the base class, so the inherited CRUD methods and the
        /// methods here work on the same store.
        /// </summary>
        public EarthRockDamCrestElevationAppService(CommonAppService commonAppService, IEarthRockDamCrestElevationRepository repository ):base(repository)
        {
            _repository = repository;
            _commonAppService = commonAppService;
        }

        /// <summary>
        /// 根据计算记录查询
        /// </summary>
        /// <param name="calId"></param>
        /// <returns></returns>
        public async Task<EarthRockDamCrestElevationDto> GetByCalculationID(Guid calId)
        {
            // With no ordering, if several records share one calculation id, which one is returned
            // depends on the query. The permission check is left to GetAsync, which loads the
            // record again by its id.
            var item = (await _repository.GetQueryableAsync()).Where(x => x.CalculationID == calId).FirstOrDefault();
            if (item == null) return null;
            return await GetAsync(item.Id);

        }

        /// <summary>
        /// 查询（含计算记录）
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override async Task<EarthRockDamCrestElevationDto> GetAsync(Guid id)
        {
            await CheckGetPolicyAsync();
            var item = await _repository.FindAsync(id);
            // A missing record yields null rather than an exception, so callers must test for it;
            // CalById turns that null into EntityNotFoundException.
            if (item == null) return null;
            var dto = base.ObjectMapper.Map<EarthRockDamCrestElevation, EarthRockDamCrestElevationDto>(item);
            // Each read makes one extra call to the common service to fill in the calculation
            // record.
            dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID);
            return dto;
        }

        /// <summary>
        /// 从上传文件导入
        /// </summary>
        /// <param name="files">上传的文件</param>
        /// <returns></returns>
        public EarthRockDamCrestElevationDto ImportFromUpload(List<IFormFile> files)
        {
            string modelName = "EarthRockDamCrestElevation";
            EarthRockDamCrestElevationDto newItem = new EarthRockDamCrestElevationDto();
            // The file is matched by a case-sensitive substring of its name, and only the first
            // match is read. Any other uploaded files are ignored.
            var file = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault();
            if(file == null) return null;
            else
            {
                // The new DTO instance only supplies the type to parse into. Results of any other
                // type are dropped, and only the first parsed item is kept.
                newItem=  SylavexClassLibrary.ImportDataFromUploadTxt(file, newItem.GetType().GetTypeInfo())
              .OfType<EarthRockDamCrestElevationDto>() .FirstOrDefault();  
                if (newItem == null) return null;
                else
                {
                    // Passing the values through the entity and back gives them the same shape as
                    // a record read from storage. Nothing is saved here.
                    var item = base.ObjectMapper.Map<EarthRockDamCrestElevationDto, EarthRockDamCrestElevation>(newItem);
                    newItem = base.ObjectMapper.Map<EarthRockDamCrestElevation, EarthRockDamCrestElevationDto>(item);
                    return newItem;
                }
            }
        }

        /// <summary>
        /// 计算 土石坝坝顶高程复核 
        /// </summary>
        /// <returns></returns>
        public ActionResult<EarthRockDamCrestElevationDto> Cal(EarthRockDamCrestElevationDto dto)
        {
            // Nothing is persisted and no policy is checked. ErDamSub works on the mapped entity,
            // and the returned DTO is mapped fresh from that entity.
            var model = base.ObjectMapper.Map<EarthRockDamCrestElevationDto, EarthRockDamCrestElevation>(dto);
            model.ErDamSub();
            dto = base.ObjectMapper.Map<EarthRockDamCrestElevation, EarthRockDamCrestElevationDto>(model);
            return dto;
        }

        /// <summary>
        /// 获取计算后的数据
        /// </summary>
        /// <returns></returns>
        public async Task<EarthRockDamCrestElevationDto> CalById(Guid id)
        {
            var dto = await GetAsync(id);
            if (dto == null) throw new EntityNotFoundException(typeof(EarthRockDamCrestElevation), id);
            var model = base.ObjectMapper.Map<EarthRockDamCrestElevationDto, EarthRockDamCrestElevation>(dto);
            model.ErDamSub();
            dto = base.ObjectMapper.Map<EarthRockDamCrestElevation, EarthRockDamCrestElevationDto>(model);
            return dto;
        }

        /// <summary>
        /// 保存土石坝坝顶高程复核
        /// </summary>
        /// <param name="input"></param>
        /// <param name="flagSaveas"></param>
        /// <returns></returns>
        public async Task<EarthRockDamCrestElevationDto> SaveModelDtoAsync(EarthRockDamCrestElevationDto input, bool flagSaveas = false)
        {
            // A save-as, or any input without an id, counts as a create and needs create
            // permission. Every other save needs update permission.
            if (flagSaveas || input.Id == Guid.Empty) await CheckCreatePolicyAsync();
            else await CheckUpdatePolicyAsync();

            if (input.Calculation == null) input.Calculation = new CalculationDto();
            // For a save-as copy, "-副本" is appended to the scheme name and the calculation id is
            // cleared. This is the same empty-id rule this method uses to mean a new record.
            if (flagSaveas && input.CalculationID != null)
            {
                input.Calculation.SchemeName += "-副本";
                input.Calculation.Id = Guid.Empty;
            }
            // The label and type are set on every save, overriding whatever the client sent.
            input.Calculation.CalculationLabel = "土石坝坝顶高程复核";
            input.Calculation.CalculationType = "EarthRockDamCrestElevation";
            // The calculation must be saved before the entity so that the entity can store the id
            // that comes back.
            input.Calculation = await _commonAppService.SaveCalculation(input.Calculation);
            input.CalculationID = input.Calculation.Id;

            if (flagSaveas || input.Id == Guid.Empty)
            {

                // The id is cleared so that a save-as inserts a new row instead of reusing the
                // source id. The id of the saved row is then copied back onto the input.
                input.Id = Guid.Empty;
                var item = base.ObjectMapper.Map<EarthRockDamCrestElevationDto, EarthRockDamCrestElevation>(input);
                var saveitem = await _repository.InsertAsync(item);
                input.Id = saveitem.Id;
            }
            else
            {
                var item = await _repository.GetAsync(input.Id);
                // The input is mapped onto the tracked entity that was loaded, so the existing row
                // is updated in place.
                base.ObjectMapper.Map(input, item);

                await _repository.UpdateAsync(item);
            }

            // The input is returned with its ids filled in. It is not read back from storage.
            return input;
        }

    }
}

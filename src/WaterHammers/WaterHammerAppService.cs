/*
 * Exposes CRUD, import, calculation and save operations for water hammer records, each of which is
 * linked to a shared calculation record through CalculationID. Reads go through GetAsync, which
 * maps the stored entity and attaches its calculation DTO from the common service. Calculation
 * requests map a DTO to an entity, run the entity's PwhSub, and map the result back without
 * storing anything. SaveModelDtoAsync saves the calculation record first, then inserts or updates
 * the water hammer entity.
 */
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Sylavex.EngineeringService.WaterHammers.Dtos;
using Volo.Abp.Domain.Repositories;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.Calculations.Dtos;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ClassLibrary;
using Volo.Abp.AutoMapper;

namespace Sylavex.EngineeringService.WaterHammers
{
    using AutoMapper;

    public class WaterHammerAppService : CrudAppService<WaterHammer, WaterHammerDto, Guid, GetInputDto, CreateUpdateWaterHammerDto, CreateUpdateWaterHammerDto>, IWaterHammerAppService
    {
        private readonly IWaterHammerRepository _repository;
        private readonly ICommonAppService _commonAppService;
        /// <summary>
        /// Get and GetList share one policy name, while create, update and delete each have their
        /// own.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "EngineeringService.WaterHammer";
        protected override string GetListPolicyName { get; set; } = "EngineeringService.WaterHammer";
        protected override string CreatePolicyName { get; set; } = "EngineeringService.WaterHammer.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.WaterHammer.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.WaterHammer.Delete";
        public WaterHammerAppService(ICommonAppService commonAppService, IWaterHammerRepository repository) : base(repository)
        {
            _repository = repository;
             _commonAppService = commonAppService;
        }

        public  async Task<WaterHammerDto> GetByCalculationID(Guid calId)
        {
            // Takes the first row for this calculation and then re-reads it by Id, so the Get
            // policy check and the calculation attachment in GetAsync both apply.
            var item = (await _repository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.CalculationID == calId).FirstOrDefault();
            if (item == null) return null;
            else return await GetAsync(item.Id).ConfigureAwait(false);
        }
        public override async Task<WaterHammerDto> GetAsync(Guid id)
        {
            await CheckGetPolicyAsync().ConfigureAwait(false);
            var item = await _repository.FindAsync(id).ConfigureAwait(false);
            // A missing id yields null rather than an exception, and callers such as CalcById
            // depend on that.
            if (item == null) return null;

            var dto = ObjectMapper.Map<WaterHammer, WaterHammerDto>(item);
            dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID).ConfigureAwait(false);
            return dto;
        }
        public WaterHammerDto ImportFromUpload(List<IFormFile> files)
        {
            string modelName = "WaterHammer";
            WaterHammerDto dto = new WaterHammerDto();
            // Only the first uploaded file whose name contains the model name is read, and any
            // others are ignored.
            var file = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault();
            if (file == null) return null;
            dto = SylavexClassLibrary.ImportDataFromUploadTxt(file, dto.GetType().GetTypeInfo()).OfType<WaterHammerDto>().FirstOrDefault();
            if (dto == null) return null;
            // Passes the parsed DTO through the entity and back, so the result holds only what
            // both mappings carry.
            var model= this.ObjectMapper.Map<WaterHammerDto, WaterHammer>(dto);
            dto= this.ObjectMapper.Map <WaterHammer,WaterHammerDto>(model);
            return dto;
        }

        /// <summary>
        /// Runs no policy check and saves nothing; the incoming DTO is only the source for a fresh
        /// entity.
        /// </summary>
        public ActionResult<WaterHammerDto> Cal(WaterHammerDto dto)
        {
            var item = this.ObjectMapper.Map<WaterHammerDto, WaterHammer>(dto);
            // PwhSub runs on the entity, and its results reach the caller only through the mapping
            // on the next line.
            item.PwhSub();
            dto = this.ObjectMapper.Map<WaterHammer,WaterHammerDto>(item);
            return dto;
        }
        public async Task<WaterHammerDto> CalById(Guid id)
        {
            var dto = await this.GetAsync(id).ConfigureAwait(false);
            if (dto == null) return null;
            var model = this.ObjectMapper.Map<WaterHammerDto, WaterHammer>(dto);
            model.PwhSub();
            dto = this.ObjectMapper.Map<WaterHammer, WaterHammerDto>(model);
            return dto;
        }
        public async Task<WaterHammerDto> SaveModelDtoAsync(WaterHammerDto input, bool flagSaveas = false)
        {

            // Uses the same condition as the save branch below, so the policy checked always
            // matches the operation performed.
            if (flagSaveas == true || input.Id == Guid.Empty) await CheckCreatePolicyAsync().ConfigureAwait(false);
            else await CheckUpdatePolicyAsync().ConfigureAwait(false);
            if (input.Calculation == null) input.Calculation = new CalculationDto();
            // For save-as on a linked record, renames the scheme and clears its Id before it is
            // handed to SaveCalculation.
            if (flagSaveas == true && input.CalculationID != null)
            {
                input.Calculation.SchemeName += "-副本";
                input.Calculation.Id = Guid.Empty;
            }
            input.Calculation.CalculationLabel = "水锤计算";
            input.Calculation.CalculationType = nameof(WaterHammer);
            // The calculation is saved before the entity so its returned Id can be stored in
            // CalculationID.
            input.Calculation = await _commonAppService.SaveCalculation(input.Calculation).ConfigureAwait(false);
            input.CalculationID = input.Calculation.Id;
            //保存数据
            if (flagSaveas == true || input.Id == Guid.Empty)
            {
                // Clears the Id on save-as so the insert does not reuse the source record's Id.
                input.Id = Guid.Empty;
                var item = ObjectMapper.Map<WaterHammerDto, WaterHammer>(input);
                var saveitem = await _repository.InsertAsync(item).ConfigureAwait(false);
                input.Id = saveitem.Id;
            }
            else
            {
                // The repository's GetAsync throws if the record is gone, and the DTO is then
                // mapped onto that loaded entity.
                var item = await _repository.GetAsync(input.Id).ConfigureAwait(false);
                ObjectMapper.Map<WaterHammerDto, WaterHammer>(input, item);
                await _repository.UpdateAsync(item).ConfigureAwait(false);
            }
            // Returns the input with its new Ids, not a fresh read of the stored entity.
            return input;
        }

    }
}

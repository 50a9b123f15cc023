/*
 * Exposes CRUD and calculation endpoints for a concrete temperature-control solution entity, each
 * linked to a shared calculation record held by the common service. Reads load the entity from the
 * repository and attach that calculation record to the DTO. Init, Cal and CalById map a DTO to the
 * domain entity, run a domain method on it (InitP110 or CtsSub) and map the result back without
 * saving anything. ImportFromUpload builds a DTO from an uploaded text file. SaveModelDtoAsync
 * saves the calculation record first so its Id can be stored on the entity before the insert or
 * update.
 */
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.ConcreteTemperatureSolutions.Dtos;
using Sylavex.EngineeringService.Permissions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.ConcreteTemperatureSolutions
{
    public class ConcreteTemperatureSolutionAppService : CrudAppService<ConcreteTemperatureSolution, ConcreteTemperatureSolutionDto, Guid, GetInputDto, CreateUpdateConcreteTemperatureSolutionDto, CreateUpdateConcreteTemperatureSolutionDto>, IConcreteTemperatureSolutionAppService
    {
        /// <summary>
        /// Kept alongside the base repository so the typed methods (FindAsync with details,
        /// GetQueryableAsync) can be called directly.
        /// </summary>
        private readonly IConcreteTemperatureSolutionRepository _repository;
        private readonly ICommonAppService _commonAppService;
        public ConcreteTemperatureSolutionAppService(ICommonAppService commonAppService, IConcreteTemperatureSolutionRepository repository) : base(repository)
        {
            this._repository = repository;
           this._commonAppService = commonAppService;
        }
        /// <summary>
        /// Maps an empty create DTO to an entity and fills it through InitP110; the result is
        /// returned as a DTO and never persisted. The method contains no await, so it completes
        /// synchronously.
        /// </summary>
        public async Task<ConcreteTemperatureSolutionDto> Init()
        {
            var input = new CreateUpdateConcreteTemperatureSolutionDto();
            var item = ObjectMapper.Map<CreateUpdateConcreteTemperatureSolutionDto, ConcreteTemperatureSolution>(input);
            item.InitP110();
            var dto = ObjectMapper.Map<ConcreteTemperatureSolution, ConcreteTemperatureSolutionDto>(item);
            return dto;
        }
        public async Task<ConcreteTemperatureSolutionDto> GetByCalculationID(Guid calId)
        {
            // No ordering is applied, so if several solutions share one calculation ID, which one
            // is returned is not fixed.
            var item = (await _repository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.CalculationID == calId).FirstOrDefault();
            if (item == null)
                return null;
            // Re-reads by Id so the result goes through GetAsync and carries the attached
            // calculation.
            return await GetAsync(item.Id).ConfigureAwait(false);
        }
        public override async Task<ConcreteTemperatureSolutionDto> GetAsync(Guid id)
        {
            // FindAsync returns null on a missing Id, so this override returns null instead of
            // throwing.
            var item = await this._repository.FindAsync(id, true).ConfigureAwait(false); ;
            if (item == null)
                return null;
            var dto = ObjectMapper.Map<ConcreteTemperatureSolution, ConcreteTemperatureSolutionDto>(item);
            dto.Calculation = await this._commonAppService.GetCalculation(item.CalculationID).ConfigureAwait(false);
            return dto;
        }
        public ConcreteTemperatureSolutionDto ImportFromUpload(List<IFormFile> files)
        {
            string modelName = "ConcreteTemperatureSolution";
            ConcreteTemperatureSolutionDto modelDto = new ConcreteTemperatureSolutionDto();
            // String.Contains is ordinal and case-sensitive, so only a file whose name contains
            // the exact model name is read; any others are ignored.
            var formFile = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault();
            if (formFile == null)
                return null;
            modelDto = SylavexClassLibrary.ImportDataFromUploadTxt(formFile, modelDto.GetType().GetTypeInfo()).OfType<ConcreteTemperatureSolutionDto>().FirstOrDefault();
            if (modelDto == null)
                return null;
            // The round trip through the entity means the returned DTO holds only what the mapping
            // carries in both directions.
            var model = base.ObjectMapper.Map<ConcreteTemperatureSolutionDto, ConcreteTemperatureSolution>(modelDto);
            modelDto = base.ObjectMapper.Map<ConcreteTemperatureSolution, ConcreteTemperatureSolutionDto>(model);
            return modelDto;
        }
        /// <summary>
        /// 计算温控方案
        /// </summary>
        public ActionResult<ConcreteTemperatureSolutionDto> Cal(ConcreteTemperatureSolutionDto dto)
        {
            // Computes from the posted DTO alone; the result is returned, not saved.
            var model = base.ObjectMapper.Map<ConcreteTemperatureSolutionDto, ConcreteTemperatureSolution>(dto);
            model.CtsSub();
            dto = base.ObjectMapper.Map<ConcreteTemperatureSolution, ConcreteTemperatureSolutionDto>(model);
            return dto;
        }
        public async Task<ConcreteTemperatureSolutionDto> CalById(Guid id)
        {
            var dto = await this.GetAsync(id).ConfigureAwait(false);
            if (dto == null)
                return null;
            // Same computation as Cal but on the stored record; the computed values are not
            // written back.
            var model = base.ObjectMapper.Map<ConcreteTemperatureSolutionDto, ConcreteTemperatureSolution>(dto);
            model.CtsSub();
            dto = base.ObjectMapper.Map<ConcreteTemperatureSolution, ConcreteTemperatureSolutionDto>(model);
            return dto;
        }
        /// <summary>
        /// async保存模型
        /// </summary>
        public async Task<ConcreteTemperatureSolutionDto> SaveModelDtoAsync(ConcreteTemperatureSolutionDto input, bool flagSaveas = false)
        {
            if (input.Calculation == null) input.Calculation = new CalculationDto();
            // Save-as applies only when a calculation already exists: the scheme name gets a
            // suffix and its Id is cleared to Guid.Empty before SaveCalculation receives it.
            if (flagSaveas && input.CalculationID.HasValue)
            {
                input.Calculation.SchemeName += "-副本";
                input.Calculation.Id = Guid.Empty;
            }
            input.Calculation.CalculationLabel = "砼温控计算";
            input.Calculation.CalculationType = "ConcreteTemperatureSolution";
            input.Calculation = await this._commonAppService.SaveCalculation(input.Calculation).ConfigureAwait(false);//公共方式保存计算说明
            // The entity must point at the calculation returned by the save, which may carry a new
            // Id.
            input.CalculationID = input.Calculation.Id;           
            
            // Save-as or an empty Id inserts a new row; resetting Id stops the copy from reusing
            // the source entity's Id, and the generated Id is copied back to the input.
            if (flagSaveas|| input.Id == Guid.Empty)
            {
                input.Id = Guid.Empty;
                var item = ObjectMapper.Map<ConcreteTemperatureSolutionDto, ConcreteTemperatureSolution>(input);
                var saveitem = await this._repository.InsertAsync(item).ConfigureAwait(false);
                input.Id = saveitem.Id;
            }
            else
            {
                // The repository's GetAsync throws if the Id does not exist; the DTO is then
                // mapped onto the loaded entity before updating.
                var item = await this._repository.GetAsync(input.Id).ConfigureAwait(false);
                ObjectMapper.Map<ConcreteTemperatureSolutionDto, ConcreteTemperatureSolution>(input, item);
                await this._repository.UpdateAsync(item).ConfigureAwait(false); 
            }
            return input;
        }
     
    }
}

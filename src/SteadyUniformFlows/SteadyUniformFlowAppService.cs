/*
 * Serves create, read, update and delete for steady uniform flow records, each linked to a
 * separate calculation record that is read and saved through the common service. Reads go through
 * GetAsync, which checks the read policy, maps the entity to a DTO and attaches its calculation.
 * Cal and CalById map a DTO into the entity, run SufSub on it and map the result back without
 * saving anything. SaveModelDtoAsync saves the calculation first, so that its Id can be stored on
 * the flow before the flow is inserted or updated.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.Calculations;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.SteadyUniformFlows.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.SteadyUniformFlows
{
    public class SteadyUniformFlowAppService : CrudAppService<
        SteadyUniformFlow,
        SteadyUniformFlowDto,
        Guid,
        GetInputDto,
        CreateUpdateSteadyUniformFlowDto, CreateUpdateSteadyUniformFlowDto>, ISteadyUniformFlowAppService
    {
        private readonly ISteadyUniformFlowRepository _repository;
        private readonly ICommonAppService _commonAppService;
        /// <summary>
        /// Get and list share one read policy, while create, update and delete each have their own.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "EngineeringService.SteadyUniformFlow";
        protected override string GetListPolicyName { get; set; } = "EngineeringService.SteadyUniformFlow";
        protected override string CreatePolicyName { get; set; } = "EngineeringService.SteadyUniformFlow.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.SteadyUniformFlow.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.SteadyUniformFlow.Delete";

        public SteadyUniformFlowAppService(ICommonAppService commonAppService, ISteadyUniformFlowRepository repository) : base(repository)
        {
            _repository = repository;
            _commonAppService = commonAppService;
        }

        public async Task<SteadyUniformFlowDto> GetByCalculationID(Guid calId)
        {
            // Takes the first flow whose CalculationID matches, then reloads it through GetAsync
            // so that the policy check and the calculation lookup still apply.
            var item = (await _repository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.CalculationID == calId).FirstOrDefault();
            if (item == null) return null;
            return await GetAsync(item.Id).ConfigureAwait(false);
        }

        public override async Task<SteadyUniformFlowDto> GetAsync(Guid id)
        {
            await CheckGetPolicyAsync().ConfigureAwait(false);
            var item = await _repository.FindAsync(id).ConfigureAwait(false);
            // A missing record gives null here rather than an exception, and CalById turns that
            // null into EntityNotFoundException.
            if (item == null) return null;

            var dto = ObjectMapper.Map<SteadyUniformFlow, SteadyUniformFlowDto>(item);
            dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID).ConfigureAwait(false);

            return dto;

        }

        public SteadyUniformFlowDto ImportFromUpload(List<IFormFile> files)
        {
            var modelName = "SteadyUniformFlow";
            var dto = new SteadyUniformFlowDto();
            // Only the first uploaded file whose name contains the model name is read; any other
            // files are ignored, and the method returns null if none match.
            var file = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault();
            if (file == null) return null;

            // The text is parsed against the DTO's type info, and only the first parsed object of
            // the DTO type is kept.
            dto = SylavexClassLibrary.ImportDataFromUploadTxt(file, dto.GetType().GetTypeInfo()).OfType<SteadyUniformFlowDto>().FirstOrDefault();
            if (dto == null) return null;

            // The round trip through the entity means the returned DTO carries only what the two
            // mappings pass across.
            var item = ObjectMapper.Map<SteadyUniformFlowDto, SteadyUniformFlow>(dto);
            dto= ObjectMapper.Map<SteadyUniformFlow, SteadyUniformFlowDto>(item);
            return dto;
        }

        public ActionResult<SteadyUniformFlowDto> Cal(SteadyUniformFlowDto dto)
        {
            var model = ObjectMapper.Map<SteadyUniformFlowDto, SteadyUniformFlow>(dto);
            // SufSub works on the entity in memory; the result is returned and never persisted.
            model.SufSub();
            dto = ObjectMapper.Map<SteadyUniformFlow, SteadyUniformFlowDto>(model);
            return dto;
        }

        public async Task<SteadyUniformFlowDto> CalById(Guid id)
        {
            var dto = await GetAsync(id).ConfigureAwait(false);
            if (dto == null) throw new EntityNotFoundException(typeof(SteadyUniformFlow), id);
            var model = ObjectMapper.Map<SteadyUniformFlowDto, SteadyUniformFlow>(dto);
            model.SufSub();
            dto = ObjectMapper.Map<SteadyUniformFlow, SteadyUniformFlowDto>(model);
            return dto;
        }


        public async Task<SteadyUniformFlowDto> SaveModelDtoAsync(SteadyUniformFlowDto input, bool flagSaveas = false)
        {
            // A save-as or an empty Id is treated as a create and needs the create policy;
            // anything else needs the update policy.
            if (flagSaveas || input.Id == Guid.Empty) await CheckCreatePolicyAsync().ConfigureAwait(false);
            else await CheckUpdatePolicyAsync().ConfigureAwait(false);
            input.Calculation ??= new CalculationDto();
            // For a save-as with an existing calculation, the Id is cleared and a suffix is added
            // to the scheme name, so the copy's calculation is sent without the source's Id.
            if (flagSaveas && input.CalculationID != null)
            {
                input.Calculation.SchemeName = input.Calculation.SchemeName + "-副本";
                input.Calculation.Id = Guid.Empty;
            }
            input.Calculation.CalculationLabel = "恒定均匀流";
            input.Calculation.CalculationType = nameof(SteadyUniformFlow);
            // The calculation is saved first because the Id it returns becomes the flow's
            // CalculationID on the next line.
            input.Calculation = await _commonAppService.SaveCalculation(input.Calculation).ConfigureAwait(false);

            input.CalculationID = input.Calculation.Id;
            if (flagSaveas || input.Id == Guid.Empty)
            {
                // Clearing the Id makes a save-as insert a new row instead of overwriting the
                // source, and the repository's assigned Id is then copied back to the input.
                input.Id = Guid.Empty;
                var item = ObjectMapper.Map<SteadyUniformFlowDto, SteadyUniformFlow>(input);
                var saveitem = await _repository.InsertAsync(item).ConfigureAwait(false);
                input.Id = saveitem.Id;
            }
            else
            {
                // Loads the stored entity and maps the input onto it; the repository's GetAsync
                // throws if the Id does not exist.
                var item = await _repository.GetAsync(input.Id).ConfigureAwait(false);
                ObjectMapper.Map(input, item);
                await _repository.UpdateAsync(item).ConfigureAwait(false);
            }
            return input;
        }

    }

}

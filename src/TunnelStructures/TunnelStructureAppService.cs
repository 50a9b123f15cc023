/*
 * Serves create, read, update, delete and calculation requests for tunnel structure records, each
 * linked to a calculation record managed through CommonAppService. Reads map the stored entity to
 * a DTO and attach its calculation. The calculation endpoints map a DTO to the entity, run the
 * entity's Cal and map the result back without saving it. Saving persists the calculation first,
 * then stores its Id on the structure before the structure is inserted or updated.
 */
using MathNet.Numerics.LinearAlgebra;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.TunnelStructures.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.TunnelStructures
{
    public class TunnelStructureAppService : CrudAppService<TunnelStructure, TunnelStructureDto, Guid, GetInputDto, CreateUpdateTunnelStructureDto, CreateUpdateTunnelStructureDto>, ITunnelStructureAppService
    {
        private readonly ITunnelStructureRepository _repository;
        private readonly CommonAppService _commonAppService;

        /// <summary>
        /// Get and list share one permission name, while create, update and delete each check their
        /// own.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "EngineeringService.TunnelStructure";
        protected override string GetListPolicyName { get; set; } = "EngineeringService.TunnelStructure";

        protected override string CreatePolicyName { get; set; } = "EngineeringService.TunnelStructure.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.TunnelStructure.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.TunnelStructure.Delete";

        public TunnelStructureAppService(CommonAppService commonAppService,
            ITunnelStructureRepository repository) : base(repository)
        {
            _repository = repository;
            _commonAppService = commonAppService;
        }
        /// <summary>
        /// Takes the first structure linked to the calculation and reloads it through GetAsync, so
        /// the permission check and calculation lookup still apply. Returns null when nothing
        /// matches.
        /// </summary>
        public async Task<TunnelStructureDto> GetByCalculationID(Guid calId)
        {
            var queryable = await _repository.GetQueryableAsync().ConfigureAwait(false);
            var item = queryable.Where(x => x.CalculationID == calId).FirstOrDefault();
            if (item == null) return null;
            return await GetAsync(item.Id).ConfigureAwait(false);
        }
        public override async Task<TunnelStructureDto> GetAsync(Guid id)
        {
            await CheckGetPolicyAsync().ConfigureAwait(false);
            // The true argument asks the repository to load related details along with the entity.
            var item = await _repository.FindAsync(id, true).ConfigureAwait(false);
            if (item == null) return null;
            var dto = ObjectMapper.Map<TunnelStructure, TunnelStructureDto>(item);
            dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID).ConfigureAwait(false);

            return dto;
        }
        /// <summary>
        /// Keeps the first uploaded file whose name contains the model name and the first
        /// TunnelStructureDto parsed from it. Returns null when no file matches or nothing parses.
        /// </summary>
        public TunnelStructureDto ImportFromUpload(List<IFormFile> files)
        {
            var modelName = "TunnelStructure";
            TunnelStructureDto outModel = new();


            var file = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault();
            if (file == null) return null;


            outModel = SylavexClassLibrary.ImportDataFromUploadTxt(file, outModel.GetType().GetTypeInfo()).OfType<TunnelStructureDto>().FirstOrDefault();
            if (outModel == null) return null;
            // The round trip through the entity means the returned DTO has the shape the entity
            // mapping produces.
            var model = ObjectMapper.Map<TunnelStructureDto, TunnelStructure>(outModel);

            outModel = ObjectMapper.Map<TunnelStructure, TunnelStructureDto>(model);

            return outModel;
        }

        /// <summary>
        /// Works only on the posted values and never touches the repository, so results are
        /// returned but not stored.
        /// </summary>
        public ActionResult<TunnelStructureDto> Cal(TunnelStructureDto dto)
        {
            var item = ObjectMapper.Map<TunnelStructureDto, TunnelStructure>(dto);
            item.Cal();
            dto = ObjectMapper.Map<TunnelStructure, TunnelStructureDto>(item);


            return dto;


        }
        public async Task<TunnelStructureDto> CalById(Guid id)
        {

            // Starts from the stored record but, like Cal, does not save the computed values.
            var dto = await GetAsync(id).ConfigureAwait(false);
            if (dto == null) throw new EntityNotFoundException(typeof(TunnelStructure), id);
            var model = ObjectMapper.Map<TunnelStructureDto, TunnelStructure>(dto);
            model.Cal();
            dto = ObjectMapper.Map<TunnelStructure, TunnelStructureDto>(model);

            return dto;

        }

        public async Task<TunnelStructureDto> SaveModelDtoAsync(TunnelStructureDto input, bool flagSaveas = false)
        {
            // A save-as or an empty Id is treated as a create and needs the create permission;
            // anything else needs update.
            if (flagSaveas || input.Id == Guid.Empty) await CheckCreatePolicyAsync().ConfigureAwait(false);
            else await CheckUpdatePolicyAsync().ConfigureAwait(false);

            input.Calculation ??= new();

            // For a save-as of a linked record, this suffixes the scheme name and clears the Id,
            // so the copy is not sent with the original calculation's Id.
            if (flagSaveas && input.CalculationID != null)
            {
                input.Calculation.SchemeName += "-副本";
                input.Calculation.Id = Guid.Empty;
            }

            // Label and type are overwritten on every save, whatever the client sent.
            input.Calculation.CalculationLabel = "隧洞结构计算";
            input.Calculation.CalculationType = nameof(TunnelStructure);
            input.Calculation = await _commonAppService.SaveCalculation(input.Calculation).ConfigureAwait(false);
            input.CalculationID = input.Calculation.Id;
            if (flagSaveas || input.Id == Guid.Empty)
            {
                // Clearing the Id makes a save-as insert a new row instead of overwriting the
                // source; the repository's new Id is copied back.
                input.Id = Guid.Empty;
                var item = ObjectMapper.Map<TunnelStructureDto, TunnelStructure>(input);
                var saveitem = await _repository.InsertAsync(item).ConfigureAwait(false);

                input.Id = saveitem.Id;
            }
            else
            {
                // Loads the existing entity with details and maps the input onto it, so fields
                // outside the DTO keep their stored values.
                var item = await _repository.GetAsync(input.Id, true).ConfigureAwait(false);
                ObjectMapper.Map(input, item);
                await _repository.UpdateAsync(item).ConfigureAwait(false);
            }

            return input;

        }

    }
}

/*
 * Serves create, read, update, delete and calculation requests for sluice hydraulic records, each
 * linked by CalculationID to a calculation record held by the common service. Reads go through
 * GetAsync, which loads the entity with details and attaches its calculation. GetByCalculationID
 * and CalById both call GetAsync, so they also pass its permission check. Cal and CalById map a
 * DTO to the entity, call DischargeCheck and then DischargeCapacityHole, and map the result back
 * without saving it. SaveModelDtoAsync saves the calculation first, so the entity can store that
 * calculation's Id before it is inserted or updated.
 */
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.SluiceHydraulics.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Reflection;
using Volo.Abp.Content;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.SluiceHydraulics
{
    public class SluiceHydraulicAppService :
        CrudAppService<
            SluiceHydraulic, //The SluiceHydraulic entity
            SluiceHydraulicDto, //Used to show SluiceHydraulics
            Guid,//Primary key of the SluiceHydraulic entity
            GetInputDto,//Used for paging/sorting
            CreateUpdateSluiceHydraulicDto,//Used to create/update a SluiceHydraulic
            CreateUpdateSluiceHydraulicDto>//Used to update a SluiceHydraulic
        , ISluiceHydraulicAppService
    {
        private readonly ICommonAppService _commonAppService;
        private readonly ISluiceHydraulicRepository _repository;

        /// <summary>
        /// Get and GetList share one policy, while create, update and delete each have their own;
        /// the CheckXPolicyAsync calls below enforce them.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "EngineeringService.Sluice";
        protected override string GetListPolicyName { get; set; } = "EngineeringService.Sluice";
        protected override string CreatePolicyName { get; set; } = "EngineeringService.Sluice.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.Sluice.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.Sluice.Delete";

        public SluiceHydraulicAppService(
            ICommonAppService commonAppService,
            ISluiceHydraulicRepository repository)
            : base(repository)
        {
            _repository = repository;
            _commonAppService = commonAppService;
        }

        public async Task<SluiceHydraulicDto> GetByCalculationID(Guid calId)
        {
            // The query runs before any permission check, and the first match is taken in no set
            // order; the item is then reloaded through GetAsync so the result carries its
            // calculation and passes the get policy.
            var queryable = await _repository.GetQueryableAsync().ConfigureAwait(false);
            var item = queryable.Where(x => x.CalculationID == calId).FirstOrDefault();
            if (item == null) return null;
            return await GetAsync(item.Id).ConfigureAwait(false);
        }

        public override async Task<SluiceHydraulicDto> GetAsync(Guid id)
        {
            await CheckGetPolicyAsync().ConfigureAwait(false);
            // FindAsync with details included returns null instead of throwing, so every caller of
            // this method must handle a null result.
            var item = await _repository.FindAsync(id, true).ConfigureAwait(false);
            if (item == null) return null;

            var dto = ObjectMapper.Map<SluiceHydraulic, SluiceHydraulicDto>(item);
            dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID).ConfigureAwait(false);
            return dto;
        }

        public SluiceHydraulicDto ImportFromUpload(List<IFormFile> files)
        {
            string modelName = "SluiceHydraulic";
            SluiceHydraulicDto dto = new SluiceHydraulicDto();
            // Picks the first upload whose name contains the model name, matched case-sensitively;
            // with no such file the method returns null.
            IFormFile file = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault();
            if (file == null) return null;

            dto = SylavexClassLibrary.ImportDataFromUploadTxt(file, dto.GetType().GetTypeInfo()).OfType<SluiceHydraulicDto>().FirstOrDefault();
            if (dto == null) return null;

            // Mapping through the entity and back means the returned DTO holds only what both
            // mapping directions carry across.
            var model = ObjectMapper.Map<SluiceHydraulicDto, SluiceHydraulic>(dto);
            dto = ObjectMapper.Map<SluiceHydraulic, SluiceHydraulicDto>(model);

            return dto;
        }

        /// <summary>
        /// No permission check and no persistence: the caller gets the entity's state after the two
        /// calls, made in the same order as in CalById.
        /// </summary>
        public ActionResult<SluiceHydraulicDto> Cal(SluiceHydraulicDto dto)
        {
            var model = ObjectMapper.Map<SluiceHydraulicDto, SluiceHydraulic>(dto);
            model.DischargeCheck();
            model.DischargeCapacityHole(1, 1, 0);

            dto = ObjectMapper.Map<SluiceHydraulic, SluiceHydraulicDto>(model);

            return dto;
        }

        public async Task<SluiceHydraulicDto> CalById(Guid id)
        {
            var dto = await GetAsync(id).ConfigureAwait(false);
            // Turns the null from GetAsync into a not-found exception for a missing id.
            if (dto == null) throw new EntityNotFoundException(typeof(SluiceHydraulic), id);

            var model = ObjectMapper.Map<SluiceHydraulicDto, SluiceHydraulic>(dto);
            model.DischargeCheck();
            model.DischargeCapacityHole(1, 1, 0);

            dto = ObjectMapper.Map<SluiceHydraulic, SluiceHydraulicDto>(model);

            return dto;
        }

        public async Task<SluiceHydraulicDto> SaveModelDtoAsync(SluiceHydraulicDto input, bool flagSaveas = false)
        {
            // A save-as or an empty Id counts as a create and needs the create policy; anything
            // else needs the update policy.
            if (flagSaveas || input.Id == Guid.Empty) await CheckCreatePolicyAsync().ConfigureAwait(false);
            else await CheckUpdatePolicyAsync().ConfigureAwait(false);
            if (input.Calculation == null) input.Calculation = new CalculationDto();

            // On save-as the scheme name gets a fixed suffix and the calculation Id is set to
            // Guid.Empty, the same marker this method uses for a new record.
            if (flagSaveas && input.CalculationID != null)
            {
                input.Calculation.SchemeName += "-副本";
                input.Calculation.Id = Guid.Empty;
            }
            input.Calculation.CalculationLabel = "水闸水力计算";
            input.Calculation.CalculationType = nameof(SluiceHydraulic);
            // The saved calculation's Id becomes CalculationID, which must be set before the
            // entity is written.
            input.Calculation = await _commonAppService.SaveCalculation(input.Calculation).ConfigureAwait(false);
            input.CalculationID = input.Calculation.Id;

            if (flagSaveas || input.Id == Guid.Empty)
            {
                // The Id is cleared so a save-as inserts a new row; the Id the repository assigns
                // is copied back to input.
                input.Id = Guid.Empty;
                var item = ObjectMapper.Map<SluiceHydraulicDto, SluiceHydraulic>(input);
                var saveitem = await _repository.InsertAsync(item).ConfigureAwait(false);
                input.Id = saveitem.Id;
            }
            else
            {
                // GetAsync throws if the record is gone; Map copies input onto the loaded entity
                // before the update.
                var item = await _repository.GetAsync(input.Id).ConfigureAwait(false);
                ObjectMapper.Map(input, item);
                await _repository.UpdateAsync(item).ConfigureAwait(false);
            }

            // Returns the input with its new Id and CalculationID, not a fresh read from the
            // store.
            return input;
        }
    }
}

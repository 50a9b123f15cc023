/*
 * Exposes sluice seepage records as an ABP CRUD application service, with each record linked to a
 * calculation record managed through ICommonAppService. Reads map the entity to a DTO and attach
 * its calculation. Import and calculation operations work on DTOs passed in by the caller. They
 * round-trip through the entity via ObjectMapper, so the result carries whatever the entity-to-DTO
 * mapping yields. Saving first stores the calculation and then inserts or updates the seepage
 * entity under the new calculation Id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.SluiceSeepages;
using Sylavex.EngineeringService.SluiceSeepages.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.SluiceSeepages
{
    public class SluiceSeepageAppService : CrudAppService<
        SluiceSeepage,
        SluiceSeepageDto,
        Guid,
        GetInputDto,
        CreateUpdateSluiceSeepageDto,
        CreateUpdateSluiceSeepageDto>, ISluiceSeepageAppService
    {
        /// <summary>
        /// Kept as the derived repository type so the service can query and fetch by calculation as
        /// well as by Id.
        /// </summary>
        private readonly ISluiceSeepageRepository _repository;
        private readonly ICommonAppService _commonAppService;
        /// <summary>
        /// Reading and listing share one permission, while create, update and delete each need
        /// their own; the CrudAppService base checks these names.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "EngineeringService.Sluice";
        protected override string GetListPolicyName { get; set; } = "EngineeringService.Sluice";
        protected override string CreatePolicyName { get; set; } = "EngineeringService.Sluice.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.Sluice.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.Sluice.Delete";

        public SluiceSeepageAppService(ICommonAppService commonAppService, ISluiceSeepageRepository repository)
            : base(repository)
        {
            _repository = repository;
            _commonAppService = commonAppService;
        }
        public async  Task<SluiceSeepageDto> GetByCalculationID(Guid calId)
        {
            // Takes the first seepage whose CalculationID matches; if several share a calculation,
            // which one comes back depends on query order.
            var item = (await _repository.GetQueryableAsync()).Where(x => x.CalculationID == calId).FirstOrDefault();
            if (item == null) return null;
            // Re-reads through GetAsync so the permission check and the attached calculation apply
            // here too.
            return await GetAsync(item.Id);
        }

        public override async Task<SluiceSeepageDto> GetAsync(Guid id)
        {
            await CheckGetPolicyAsync();
            var item = await _repository.FindAsync(id);
            // Returns null for a missing Id rather than throwing, unlike the repository GetAsync
            // used when saving.
            if (item == null) return null;

            var dto = ObjectMapper.Map<SluiceSeepage, SluiceSeepageDto>(item);
            dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID);
            return dto;
        }


        public  SluiceSeepageDto ImportFromUpload(List<IFormFile> files)
        {
            var dto = new SluiceSeepageDto();
            var modelName = "SluiceSeepage";
            // Picks the first uploaded file whose name contains the model name; other files are
            // ignored.
            var file = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault();

            if (file == null) return null;
            {
                var models = SylavexClassLibrary.ImportDataFromUploadTxt(file, dto.GetType().GetTypeInfo()).OfType<SluiceSeepageDto>().ToList();
                dto = models.FirstOrDefault();
                if (dto == null) return null;
                // The DTO-to-entity-to-DTO round trip means only what both mappings carry reaches
                // the returned DTO.
                var model = ObjectMapper.Map<SluiceSeepageDto, SluiceSeepage>(dto);
                dto  = ObjectMapper.Map<SluiceSeepage, SluiceSeepageDto>(model);
            }
            return  dto;
        }
        public  ActionResult<SluiceSeepageDto> Cal(SluiceSeepageDto dto)
        {
            var model = ObjectMapper.Map<SluiceSeepageDto, SluiceSeepage>(dto);
            // ScSub runs on the mapped entity, and its results are read back by mapping the entity
            // to a new DTO.
            model.ScSub();
            dto = ObjectMapper.Map<SluiceSeepage, SluiceSeepageDto>(model);
            return dto;
        }

        public async  Task<SluiceSeepageDto> CalById(Guid id)
        {
            var dto = await GetAsync(id);
            // Unlike GetAsync, a missing record here becomes an EntityNotFoundException.
            if (dto == null) throw new EntityNotFoundException(typeof(SluiceSeepage), id);
            var model = ObjectMapper.Map<SluiceSeepageDto, SluiceSeepage>(dto);
            model.ScSub();
            dto = ObjectMapper.Map<SluiceSeepage, SluiceSeepageDto>(model);
            return dto;
        }

        //保存或添加模型
        public async Task<SluiceSeepageDto> SaveModelDtoAsync(SluiceSeepageDto input, bool flagSaveas = false)
        {
            // A save-as or an empty Id takes the create path and needs the create permission;
            // anything else needs the update permission.
            if (flagSaveas || input.Id == Guid.Empty) await CheckCreatePolicyAsync();
            else await CheckUpdatePolicyAsync();
            if (input.Calculation == null) input.Calculation = new CalculationDto();
            if (flagSaveas&& input.CalculationID != null)
            {
                input.Calculation.SchemeName += "-副本";
                // Clearing the copied calculation's Id before it is saved keeps the copy from
                // reusing the original calculation's Id.
                input.Calculation.Id = Guid.Empty;
            }
            input.Calculation.CalculationLabel = "水闸渗流计算";
            input.Calculation.CalculationType = "SluiceSeepage";
            //添加文档和数据表
            input.Calculation = await _commonAppService.SaveCalculation(input.Calculation);
            // The calculation is saved first so that its Id exists to link the seepage record to.
            input.CalculationID = input.Calculation.Id;
            if (flagSaveas || input.Id == Guid.Empty)
            {
                // On save-as the old Id is dropped, so a new row is inserted and its Id is written
                // back to the input.
                input.Id = Guid.Empty;
                var item = ObjectMapper.Map<SluiceSeepageDto, SluiceSeepage>(input);
                var saveitem = await _repository.InsertAsync(item);
                input.Id = saveitem.Id;
            }
            else
            {
                // The repository GetAsync throws if the Id no longer exists; the input is then
                // mapped onto the loaded entity before the update.
                var item = await _repository.GetAsync(input.Id);
                ObjectMapper.Map(input, item);
                await _repository.UpdateAsync(item);
            }
            return input;
        }
    }
}

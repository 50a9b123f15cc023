/*
 * Serves SideChannelSurface records through ABP's CRUD base class, guarded by the permission
 * policy names below. Reads attach the linked calculation fetched through CommonAppService. Saves
 * write that calculation first, then insert or update the surface record that points to it by
 * CalculationID. The calculation endpoints map a DTO to the entity, run ScsSub on it, and map the
 * result back, so computed values come from the entity. Upload import parses a text file and
 * round-trips it through the same mappings without storing anything.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.SideChannelSurfaces.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;

namespace Sylavex.EngineeringService.SideChannelSurfaces
{
    public class SideChannelSurfaceAppService : CrudAppService<SideChannelSurface, SideChannelSurfaceDto, Guid, GetInputDto, CreateUpdateSideChannelSurfaceDto, CreateUpdateSideChannelSurfaceDto>,
     ISideChannelSurfaceAppService
    {

        /// <summary>
        /// Get and GetList share the base policy, while create, update and delete each need their
        /// own suffixed policy, which SaveModelDtoAsync also checks.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "EngineeringService.SideChannelSurface";
        protected override string GetListPolicyName { get; set; } = "EngineeringService.SideChannelSurface";
        protected override string CreatePolicyName { get; set; } = "EngineeringService.SideChannelSurface.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.SideChannelSurface.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.SideChannelSurface.Delete";

        private readonly ISideChannelSurfaceRepository _repository;
        private readonly CommonAppService _commonAppService;
        public SideChannelSurfaceAppService(CommonAppService commonAppService, ISideChannelSurfaceRepository repository) : base(repository)
        {
            _repository = repository;
            _commonAppService = commonAppService;
        }


        public async Task<SideChannelSurfaceDto> GetByCalculationID(Guid calId)
        {
            // If several surfaces share one calculation, only the first one the query yields is
            // used.
            var item = (await _repository.GetQueryableAsync()).Where(x => x.CalculationID == calId).FirstOrDefault();
            if (item == null)
                return null;
            // Re-reading through GetAsync applies the read policy check and fills in the
            // Calculation property.
            var dto = await this.GetAsync(item.Id);

             return dto;
        }

        public override async Task<SideChannelSurfaceDto> GetAsync(Guid id)
        {
            await CheckGetPolicyAsync();
            var item = await _repository.FindAsync(id);
            // A missing id gives null rather than an exception; CalById turns that null into
            // EntityNotFoundException.
            if (item == null) return null;
            var dto = ObjectMapper.Map<SideChannelSurface, SideChannelSurfaceDto>(item);
            dto.Calculation =await _commonAppService.GetCalculation(item.CalculationID);

            return dto;

        }

        public SideChannelSurfaceDto ImportFromUpload(List<IFormFile> files)
        {
            string modelName = "SideChannelSurface";
            var dto = new SideChannelSurfaceDto();
            // Only the first uploaded file whose name contains the model name is read, and null
            // comes back when no file matches or the parse yields no SideChannelSurfaceDto.
            var fileModel = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault( );
            if (fileModel == null) return null;
            var models = SylavexClassLibrary.ImportDataFromUploadTxt(fileModel, dto.GetType().GetTypeInfo());
            dto = models.OfType<SideChannelSurfaceDto>().FirstOrDefault();
            if (dto == null) return null;
            // The DTO to entity to DTO round trip shapes the result through both mapping profiles;
            // nothing is saved.
            var model = this.ObjectMapper.Map<SideChannelSurfaceDto, SideChannelSurface>(dto);
            dto = ObjectMapper.Map<SideChannelSurface, SideChannelSurfaceDto>(model);
            return dto;
        }

        public ActionResult<SideChannelSurfaceDto> Cal(SideChannelSurfaceDto dto)
        {
            var model = this.ObjectMapper.Map<SideChannelSurfaceDto, SideChannelSurface>(dto);
            // ScsSub fills the entity in place; this endpoint does no policy check and no database
            // access.
            model.ScsSub();
            dto = ObjectMapper.Map<SideChannelSurface, SideChannelSurfaceDto>(model);
            return dto;
        }
         

        public async Task<SideChannelSurfaceDto> CalById(Guid id)
        {
            var dto = await this.GetAsync(id);
            if (dto == null) throw new EntityNotFoundException(typeof(SideChannelSurface), id);
            // The stored record is recomputed, but the results are returned only and never written
            // back.
            var model = this.ObjectMapper.Map<SideChannelSurfaceDto, SideChannelSurface>(dto);
            model.ScsSub();
            dto = ObjectMapper.Map<SideChannelSurface, SideChannelSurfaceDto>(model);
            return dto;
        }


        public async Task<SideChannelSurfaceDto> SaveModelDtoAsync(SideChannelSurfaceDto input, bool flagSaveas = false)
        {
            // A save-as or an empty Id means a new row, so the create policy applies; otherwise
            // the update policy does.
            if (flagSaveas || input.Id == Guid.Empty) await CheckCreatePolicyAsync();
            else await CheckUpdatePolicyAsync();
            if (input.Calculation == null) input.Calculation = new CalculationDto();

            // For a save-as, clearing the calculation Id and appending a suffix to its scheme name
            // keeps the copy from reusing the source calculation's Id.
            if (flagSaveas && input.CalculationID != null)
            {
                input.Calculation.SchemeName += "-副本";
                input.Calculation.Id = Guid.Empty;
            }
            input.Calculation.CalculationLabel = "侧堰水面线";
            input.Calculation.CalculationType = "SideChannelSurface";

            // The calculation is saved before the surface so that CalculationID can take the Id
            // returned by the save.
            input.Calculation = await _commonAppService.SaveCalculation(input.Calculation);
            input.CalculationID = input.Calculation.Id;
            if (flagSaveas || input.Id== Guid.Empty)
            {
                // Clearing Id on a save-as makes the insert create a new row instead of
                // overwriting the source record.
                input.Id = Guid.Empty;
                var item = this.ObjectMapper.Map<SideChannelSurfaceDto, SideChannelSurface>(input);
                var saveitem = await _repository.InsertAsync(item);
                input.Id = saveitem.Id;
            }
            else
            {
                // Repository GetAsync throws when the Id no longer exists, so an update never
                // creates a row.
                var item = await _repository.GetAsync(input.Id);
                this.ObjectMapper.Map(input, item);
                await _repository.UpdateAsync(item);
            }
            // The input is returned with its new Ids set, not re-read from the database.
            return input;
        }

 

    }
}

/*
 * Serves gravity retaining wall records through ABP's CRUD base class, pairing each wall entity
 * with a separate calculation record that CommonAppService loads and saves, linked by
 * CalculationID. Reads go through GetAsync, which attaches the calculation to the mapped DTO;
 * GetByCalculationID and CalById build on it. Cal and CalById map a DTO to the entity, run GrwSub
 * on it, and map the result back without saving it. SaveModelDtoAsync saves the calculation first
 * so its Id is known before the wall is inserted or updated.
 */
using Volo.Abp.Application.Services;
using Sylavex.EngineeringService.GravityRetainingWalls.Dtos;
using Volo.Abp.Domain.Repositories;
using Sylavex.EngineeringService.Commons;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Reflection;
using Sylavex.ClassLibrary;
using Volo.Abp.Application.Dtos;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Domain.Entities;

namespace Sylavex.EngineeringService.GravityRetainingWalls
{
    public class GravityRetainingWallAppService : CrudAppService<GravityRetainingWall, GravityRetainingWallDto, Guid, GetInputDto, CreateUpdateGravityRetainingWallDto, CreateUpdateGravityRetainingWallDto>, IGravityRetainingWallAppService
    {
        private readonly IGravityRetainingWallRepository _repository;
        private readonly CommonAppService _commonAppService;
        /// <summary>
        /// Permission names checked by the base class; get and list share one policy, while create,
        /// update and delete each have their own.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "EngineeringService.GravityRetainingWall";
        protected override string GetListPolicyName { get; set; } = "EngineeringService.GravityRetainingWall";
        protected override string CreatePolicyName { get; set; } = "EngineeringService.GravityRetainingWall.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.GravityRetainingWall.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.GravityRetainingWall.Delete";
        public GravityRetainingWallAppService(CommonAppService commonAppService, IGravityRetainingWallRepository repository) : base(repository)
        {
            _repository = repository;
            _commonAppService = commonAppService;
        }

        public async Task<GravityRetainingWallDto> GetByCalculationID(Guid calId)
        {
            // No ordering is applied, so if several walls share a CalculationID, which one is
            // taken is not fixed; the match is then reloaded through GetAsync so the policy check
            // and calculation attachment apply.
            var item = (await _repository.GetQueryableAsync()).Where(x => x.CalculationID == calId).FirstOrDefault();
            if (item != null)
                return await GetAsync(item.Id);
            else
                return null;
        }

        /// <summary>
        /// Returns null rather than throwing when no wall has this id, which is why CalById checks
        /// for null itself.
        /// </summary>
        public override async Task<GravityRetainingWallDto> GetAsync(Guid id)
        {
            await CheckGetPolicyAsync();
            var item = await _repository.FindAsync(id);
            if (item != null)
            {
                var dto = ObjectMapper.Map<GravityRetainingWall, GravityRetainingWallDto>(item);
                dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID);
                return dto;
            }
            else
                return null;
        }

        public GravityRetainingWallDto ImportFromUpload(List<IFormFile> files)
        {
            var modelName = "GravityRetainingWall";
            GravityRetainingWallDto data = new GravityRetainingWallDto();
            // The match is a case-sensitive substring test, so "GravityRetainingWall_2.txt" is
            // picked but "gravityretainingwall.txt" is not; the first matching upload wins.
            IFormFile file = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault();
            if (file == null)
                return null;
            else
            {
                // Only parsed objects of this DTO type are kept, and only the first of them is
                // used.
                data = SylavexClassLibrary.ImportDataFromUploadTxt(file, data.GetType().GetTypeInfo()).OfType<GravityRetainingWallDto>().FirstOrDefault();
                if (data == null)
                    return null;
                else
                {
                    // The round trip through the entity returns the values as the entity mappings
                    // reproduce them, not the raw parsed object.
                    var model = ObjectMapper.Map<GravityRetainingWallDto, GravityRetainingWall>(data);
                    data = ObjectMapper.Map<GravityRetainingWall, GravityRetainingWallDto>(model);
                    return data;
                }
            }
        }

        public ActionResult<GravityRetainingWallDto> Cal(GravityRetainingWallDto dto)
        {
            var model = ObjectMapper.Map<GravityRetainingWallDto, GravityRetainingWall>(dto);
            // GrwSub runs on the in-memory entity only; nothing here writes the result to the
            // repository.
            model.GrwSub();
            dto = ObjectMapper.Map<GravityRetainingWall, GravityRetainingWallDto>(model);
            return dto;
        }

        public async Task<GravityRetainingWallDto> CalById(Guid id)
        {
            var dto = await GetAsync(id);
            // Turns the null from GetAsync into a not-found error for this id.
            if (dto == null) throw new EntityNotFoundException(typeof(GravityRetainingWall), id);
            var model = ObjectMapper.Map<GravityRetainingWallDto, GravityRetainingWall>(dto);
            model.GrwSub();
            dto = ObjectMapper.Map<GravityRetainingWall, GravityRetainingWallDto>(model);
            return dto;
        }

        public async Task<GravityRetainingWallDto> SaveModelDtoAsync(GravityRetainingWallDto input, bool flagSaveas = false)
        {
            // A save-as or an input with an empty Id is handled as a create and needs the create
            // policy; anything else needs the update policy.
            if (flagSaveas == true || input.Id == Guid.Empty) await CheckCreatePolicyAsync();
            else await CheckUpdatePolicyAsync();
            if (input.Calculation == null) input.Calculation = new CalculationDto();
            // For a save-as, a suffix is appended to the scheme name and the calculation Id is
            // cleared, so the copy does not carry the original calculation's Id.
            if (flagSaveas == true && input.CalculationID != null)
            {
                input.Calculation.SchemeName += "-副本";
                input.Calculation.Id = Guid.Empty;
            }

            //先增加一个计算 应用简单计算类型，最后再补充信息
            input.Calculation.CalculationLabel = "挡土墙稳定计算";
            input.Calculation.CalculationType = "GravityRetainingWall";
            // The calculation is saved before the wall, and the Id it comes back with becomes the
            // wall's CalculationID.
            input.Calculation = await _commonAppService.SaveCalculation(input.Calculation);
            input.CalculationID = input.Calculation.Id;
            if (flagSaveas == true || input.Id == Guid.Empty)
            {
                // Clearing the Id makes a save-as insert a new row instead of reusing the source
                // wall's Id; the Id from the insert is copied back to the input.
                input.Id = Guid.Empty;
                var item = ObjectMapper.Map<GravityRetainingWallDto, GravityRetainingWall>(input);
                var saveitem = await _repository.InsertAsync(item);
                input.Id = saveitem.Id;
            }
            else
            {
                // The existing entity is loaded, the input is mapped onto it, and it is then
                // updated.
                var item = await _repository.GetAsync(input.Id);
                ObjectMapper.Map(input, item);
                await _repository.UpdateAsync(item);
            }

            // Returns the input with its Ids filled in, not a copy re-read from the repository.
            return input;
        }
    }
}

/*
 * Serves create, read, update, delete and calculation requests for storm design flood records
 * through ABP's CrudAppService, with a permission policy checked for each kind of access. Reads
 * attach the linked DesignStormResult, matched through a calculation ID, and the Calculation
 * record from the common service. Import, Cal, CalById and ForecastCal map a DTO onto the entity,
 * run its domain calculations and map back without saving. Saving stores the Calculation record
 * first so its Id becomes the entity's CalculationID, may insert a new DesignStormResult under its
 * own calculation record, and then inserts or updates the entity. List queries pass through
 * organization and JSON filters, a default sort and paging.
 */
using Microsoft.EntityFrameworkCore;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.StormDesignFloods.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using System.Reflection;
using System.Linq.Expressions;
using System.Runtime.ConstrainedExecution;
using Sylavex.ClassLibrary;
using System.Dynamic;
using Volo.Abp.Users;
using Sylavex.CommonService.Users;
using Sylavex.CommonService.Organizations;
using Sylavex.EngineeringService.Calculations;
using Volo.Abp.DependencyInjection;

namespace Sylavex.EngineeringService.StormDesignFloods
{
    public class StormDesignFloodAppService : CrudAppService<StormDesignFlood, StormDesignFloodDto, Guid, GetInputDto, CreateUpdateStormDesignFloodDto, CreateUpdateStormDesignFloodDto>, IStormDesignFloodAppService
     {
        //权限设置
        protected override string GetPolicyName { get; set; } = "EngineeringService.StormDesignFlood";
        /// <summary>
        /// Listing uses the same policy as reading one record, so anyone allowed to read a record
        /// may also list records.
        /// </summary>
        protected override string GetListPolicyName { get; set; } = "EngineeringService.StormDesignFlood";
        protected override string CreatePolicyName { get; set; } = "EngineeringService.StormDesignFlood.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.StormDesignFlood.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.StormDesignFlood.Delete";

        //仓储基类C层
        private readonly IStormDesignFloodRepository _repository;

        //用于验证是否加载相关用户和部门信息
        private bool flagCascadeId = false;
        /// <summary>
        /// Used only when looking up the current user's organization memberships for cascade
        /// filtering.
        /// </summary>
        private ICurrentUser _currentUser;

        private readonly IRepository<Organization, Guid> _orgRepository;
        private readonly IRepository<UserOrganization> _userOrgsRepository;
        private readonly ICommonAppService _commonAppService;
        /// <summary>
        /// DesignStormResult rows are found and linked through their CalculationID, not through
        /// their own Id.
        /// </summary>
        private readonly IDesignStormResultRepository _designStormResultRepository;


        public StormDesignFloodAppService(
            ICurrentUser currentUser,
            IRepository<Organization, Guid> orgRepository,
            IRepository<UserOrganization> userOrgsRepository,
            ICommonAppService commonAppService,
            IDesignStormResultRepository designStormResultRepository,
        IStormDesignFloodRepository repository)
            : base(repository)
        {
            _repository = repository;
            _currentUser = currentUser;
            _orgRepository = orgRepository;
            _userOrgsRepository = userOrgsRepository;
            _commonAppService = commonAppService;
            _designStormResultRepository = designStormResultRepository;
        }

        /// <summary>
        /// Takes the first entity with this CalculationID and returns null if there is none.
        /// Otherwise it calls GetAsync, so the result passes the same permission check and carries
        /// the same related data.
        /// </summary>
        public async Task<StormDesignFloodDto> GetByCalculationID(Guid calId)
        {
            var item = (await _repository.GetQueryableAsync()).Where(x => x.CalculationID == calId).FirstOrDefault();
            if (item == null)
                return null;
            return await GetAsync(item.Id);
        }

        public override async Task<StormDesignFloodDto> GetAsync(Guid id)
        {
            await CheckGetPolicyAsync();
            // FindAsync with details returns null for a missing id, so GetAsync returns null here
            // instead of throwing.
            var item = await _repository.FindAsync(id, true);
            if (item == null)
                return null;
            // The entity's CalculationDesignStormResultID is matched against
            // DesignStormResult.CalculationID. If no row matches, the property becomes null.
            item.DesignStormResult = await _designStormResultRepository.FirstOrDefaultAsync(x => x.CalculationID == item.CalculationDesignStormResultID);
            var dto = ObjectMapper.Map<StormDesignFlood, StormDesignFloodDto>(item);
            // Set after mapping, so it replaces whatever the mapper put in Calculation.
            dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID);
            return dto;
        }

        /// <summary>
        /// Picks files by substring of their file name, and the first match wins in each category.
        /// The StormDesignFlood file is required and null is returned without it. The
        /// DesignStormResult, Rainfall and Forecast files are optional and fill their properties
        /// only when present.
        /// </summary>
        public StormDesignFloodDto ImportFromUpload(List<IFormFile> files)
        {
            string modelName = nameof(StormDesignFlood);
            StormDesignFloodDto dto = new StormDesignFloodDto();
            var file = files.Where(x => x.FileName.Contains(modelName))
                .FirstOrDefault();
            if (file == null)
            {
                return null;
            }
            // Parses the file into objects of the DTO type and keeps the first. Returns null when
            // nothing is parsed.
            dto = SylavexClassLibrary.ImportDataFromUploadTxt(file, dto.GetType().GetTypeInfo()).OfType<StormDesignFloodDto>().FirstOrDefault(); ;
            if (dto == null)
            {
                return null;
            }
            string CalculationType = "DesignStormResult";
            file = files.Where(x => x.FileName.Contains(CalculationType))
                .FirstOrDefault();
            if (file != null)
                dto.DesignStormResult = SylavexClassLibrary.ImportDataFromUploadTxt(file, typeof(DesignStormResultDto).GetTypeInfo()).OfType<DesignStormResultDto>().FirstOrDefault(); 
            CalculationType = "Rainfall";
            file = files.Where(x => x.FileName.Contains(CalculationType))
    .FirstOrDefault();
            // Rainfall and Forecast files share the same row type but fill separate lists.
            if (file != null)
                dto.RainfallList = SylavexClassLibrary.ImportDataFromUploadTxt(file, typeof(StormFloodRountingGraphDto).GetTypeInfo()).OfType<StormFloodRountingGraphDto>().ToList();
            CalculationType = "Forecast";
            file = files.Where(x => x.FileName.Contains(CalculationType))
    .FirstOrDefault();
            if (file != null)
                dto.ForecastList = SylavexClassLibrary.ImportDataFromUploadTxt(file, typeof(StormFloodRountingGraphDto).GetTypeInfo()).OfType<StormFloodRountingGraphDto>().ToList();

            // Round-trips through the entity so the returned DTO has the shape an entity mapping
            // gives. Nothing is saved.
            var item = ObjectMapper.Map<StormDesignFloodDto, StormDesignFlood>(dto);
            dto = ObjectMapper.Map<StormDesignFlood, StormDesignFloodDto>(item);

            return dto;
        }

        /// <summary>
        /// Computes through QmListSub on a mapped entity and returns the result. Nothing is loaded
        /// or persisted.
        /// </summary>
        public ActionResult<StormDesignFloodDto> Cal(StormDesignFloodDto dto)
        {
            var model = ObjectMapper.Map<StormDesignFloodDto, StormDesignFlood>(dto);
            model.QmListSub();
            dto = ObjectMapper.Map<StormDesignFlood, StormDesignFloodDto>(model);
            return dto;
        }

        public async Task<StormDesignFloodDto> CalById(Guid id)
        {
            var dto = await GetAsync(id);
            // Unlike GetAsync, a missing record raises EntityNotFoundException here. The
            // calculation result is returned without being saved.
            if (dto == null) throw new EntityNotFoundException(typeof(StormDesignFlood), id);
            var model = ObjectMapper.Map<StormDesignFloodDto, StormDesignFlood>(dto);
            model.QmListSub();
            dto = ObjectMapper.Map<StormDesignFlood, StormDesignFloodDto>(model);
            return dto;
        }

        public async Task<StormDesignFloodDto> SaveModelDtoAsync(StormDesignFloodDto input, bool flagSaveas = false)
        {
            // Save-as or an empty Id counts as a create and needs the create policy. Any other
            // call needs the update policy.
            await (flagSaveas || input.Id == Guid.Empty ? CheckCreatePolicyAsync() : CheckUpdatePolicyAsync());
            if (input.Calculation == null)
                input.Calculation = new CalculationDto();
            // For save-as, the Calculation's Id is cleared and a suffix is appended to its scheme
            // name before SaveCalculation runs.
            if (flagSaveas && input.CalculationID != null)
            {
                input.Calculation.SchemeName += "-副本";
                input.Calculation.Id = Guid.Empty;
            }
            // Label and type are overwritten on every save, whatever the input carried.
            input.Calculation.CalculationLabel = "暴雨推求洪水";
            input.Calculation.CalculationType = "StormDesignFlood";
            // The DTO returned by SaveCalculation replaces the input's, and its Id becomes
            // CalculationID. The entity therefore points at the calculation saved in this call.
            input.Calculation = await _commonAppService.SaveCalculation(input.Calculation);
            input.CalculationID = input.Calculation.Id;

            // Only a DesignStormResult with an empty Id is inserted, and one that already has an
            // Id is left untouched. If no CalculationDesignStormResultID exists yet, a separate
            // calculation record is saved first and its Id becomes the key that GetAsync later
            // matches on.
            if (input.DesignStormResult != null && input.DesignStormResult.Id == Guid.Empty)
            {
                if (input.CalculationDesignStormResultID == Guid.Empty || input.CalculationDesignStormResultID == null)
                {
                    CalculationDto caldto = new CalculationDto();
                    caldto.CalculationLabel = "暴雨成果";
                    caldto.CalculationType = nameof(DesignStormResult);
                    var calitem = await _commonAppService.SaveCalculation(caldto);
                    input.CalculationDesignStormResultID = calitem.Id;
                }
                input.DesignStormResult.CalculationID = input.CalculationDesignStormResultID;
                await _designStormResultRepository.InsertAsync(ObjectMapper.Map<DesignStormResultDto, DesignStormResult>(input.DesignStormResult));

            }

            // Save-as resets Id to empty so an insert happens even when the input had an Id. The
            // new Id is then copied back onto the input.
            if (flagSaveas || input.Id == Guid.Empty)
            {
                input.Id = Guid.Empty;
                var item = ObjectMapper.Map<StormDesignFloodDto, StormDesignFlood>(input);
                var saveitem = await _repository.InsertAsync(item);
                input.Id = saveitem.Id;
            }
            else
            {
                // Loads the stored entity with details and maps the input onto it in place before
                // updating.
                var item = await _repository.GetAsync(input.Id, true);
                ObjectMapper.Map<StormDesignFloodDto, StormDesignFlood>(input, item);
                await _repository.UpdateAsync(item);
            }
            // Returns the input, now carrying Id, CalculationID and Calculation. It is not re-read
            // from the store.
            return input;
        }

        public override async Task<PagedResultDto<StormDesignFloodDto>> GetListAsync(GetInputDto input)
        {
            await CheckGetListPolicyAsync();
            var query = await _repository.GetQueryableAsync();
            // flagCascadeId is false, so FilterByCascadeIds hands the query back unchanged in this
            // call.
            query = await FilterByCascadeIds(query, flagCascadeId);//自动过滤机构树、用户
            query = FilterByInputFilter(query, input.Filter);//格式:[{"id":"CalculationID","value":"0f2624b2-ac93-c219-b3bd-3a1fb150ddcf"}]
            if (input.Sorting.IsNullOrWhiteSpace())
                input.Sorting = "CalculationID DESC";
            // The sorting string is parsed by Dynamic LINQ, so it must name entity properties, for
            // example "CalculationID DESC".
            query = query.OrderBy(input.Sorting);
            // Counted after filtering but before paging. For 25 matches with SkipCount 20 and
            // MaxResultCount 10, TotalCount is 25 and 5 items come back.
            var totalCount = query.Count();
            var items = query.Skip(input.SkipCount).Take(input.MaxResultCount).ToList();
            // These DTOs lack DesignStormResult and Calculation, which only GetAsync fills.
            var itemDtos = ObjectMapper.Map<List<StormDesignFlood>, List<StormDesignFloodDto>>(items);
            return new PagedResultDto<StormDesignFloodDto>(totalCount, itemDtos);
        }

        /// <summary>
        /// Reuses GetListAsync, so filtering, sorting, paging and the permission check are
        /// identical. Only the returned page is remapped.
        /// </summary>
        public async Task<PagedResultDto<StormDesignFloodSelectDto>> GetListSelectAsync(GetInputDto input)
        {
            //GetListAsync已过滤
            var result = await GetListAsync(input);
            var itemDtos = ObjectMapper.Map<List<StormDesignFloodDto>, List<StormDesignFloodSelectDto>>(result.Items.ToList());
            return new PagedResultDto<StormDesignFloodSelectDto>(result.TotalCount, itemDtos);
        }

        public async Task<PagedResultDto<StormDesignFloodTableDto>> GetListTableAsync(GetInputDto input)
        {
            //GetListAsync已过滤
            var result = await GetListAsync(input);
            var itemDtos = ObjectMapper.Map<List<StormDesignFloodDto>, List<StormDesignFloodTableDto>>(result.Items.ToList());
            return new PagedResultDto<StormDesignFloodTableDto>(result.TotalCount, itemDtos);
        }
        /// <summary>
        /// 获取当前用户所属机构的层级ID
        /// </summary> 
        private async Task<List<string>> GetCurrentUserCascadeIds()
        {
            // Collects the organization Ids linked to the current user through the
            // user-organization table.
            var orgIds = (await _userOrgsRepository.GetQueryableAsync()).Where(_ => _.UserId == _currentUser.GetId())
                .Select(_ => _.OrganizationId).ToList();
            // Dynamic LINQ binds the Id list to @0 for an "in" test. The CascadeId of each
            // matching organization is returned.
            return (await _orgRepository.GetQueryableAsync())
.Where("it.Id in @0 ", orgIds).Select(x => x.CascadeId).ToList();//Linq动态查询包 层级只能拆分再动态，否则出现Bug
        }
        /// <summary>
        /// Each user cascade ID becomes a Contains filter, and the filters are combined with Union.
        /// A record matches when its non-empty CascadeId contains any of them. With user IDs "1.2"
        /// and "1.5", records with "1.2.3" or "1.5" match.
        /// </summary>
        private async Task<IQueryable<StormDesignFlood>> FilterByCascadeIds(IQueryable<StormDesignFlood> query, bool flagCascadeId = true)
        {
            if (!flagCascadeId)
                return query;
            //层级过滤
            IQueryable<StormDesignFlood> results = null;
            var currentUserCascadeIds = await GetCurrentUserCascadeIds();
            if (currentUserCascadeIds != null)
            {
                foreach (var cascadeId in currentUserCascadeIds)
                {
                    var temp = query.Where(x => !string.IsNullOrEmpty(x.CascadeId) && x.CascadeId.Contains(cascadeId));
                    if (results != null)
                        results = results.Union(temp);
                    else
                        results = temp;
                }
            }
            return results;
        }
        /// <summary>
        /// A blank filter returns the query unchanged. Otherwise only the CalculationID field is
        /// passed to the expression builder, so other fields in the JSON do not filter.
        /// </summary>
        private static IQueryable<StormDesignFlood> FilterByInputFilter(IQueryable<StormDesignFlood> query, string inputFilter)
        {
            //上述Filter传入的是Json数据：[{"id":"CalculationID","value":"0f2624b2-ac93-c219-b3bd-3a1fb150ddcf"}]
            if (string.IsNullOrWhiteSpace(inputFilter))
                return query;
            string[] queryFields = new string[] { "CalculationID" };
            var lambda = LambdaExpressionBuilder.GetCommonFilterExpression<StormDesignFlood>(queryFields, inputFilter);
            query = query.Where(lambda);
            return query;
        }

        /// <summary>
        /// Loads every row and writes it back through UpdateManyAsync. flagUpdate is fixed at true,
        /// so the update always runs and the method returns true.
        /// </summary>
        public async Task<bool> RefreshAllAsync()
        {
            var items = (await _repository.GetQueryableAsync()).ToList();
            //按需刷新
            bool flagUpdate = true;
            if (flagUpdate)
            {
                await _repository.UpdateManyAsync(items);
            }
            return true;
        }

        /// <summary>
        /// Inserts the mapped batch. TotalCount is the number of items inserted, not the number in
        /// the store.
        /// </summary>
        public async Task<PagedResultDto<StormDesignFloodDto>> PostList(List<CreateUpdateStormDesignFloodDto> input)
        {
            await CheckCreatePolicyAsync();
            var items = ObjectMapper.Map<List<CreateUpdateStormDesignFloodDto>, List<StormDesignFlood>>(input);
            await _repository.InsertManyAsync(items);
            var itemDtos = ObjectMapper.Map<List<StormDesignFlood>, List<StormDesignFloodDto>>(items);
            return new PagedResultDto<StormDesignFloodDto>(itemDtos.Count(), itemDtos);
        }

        /// <summary>
        /// With changePropsString, a comma-separated list of property names, each DTO is matched to
        /// the first stored entity with the same CalculationID. Only the named properties that
        /// exist on both types are copied, by reflection. DTOs without a match are skipped. Without
        /// the string, whole DTOs are mapped to entities and updated.
        /// </summary>
        public async Task<PagedResultDto<StormDesignFloodDto>> PutList(List<StormDesignFloodDto> input, string changePropsString = null)
        {
            await CheckUpdatePolicyAsync();
            List<StormDesignFlood> changeList = new List<StormDesignFlood>();
            if (changePropsString != null)
            {
                string[] changeProps = changePropsString.Split(',');
                // Loads every stored entity once, and matching then runs in memory for each DTO.
                var queryList = await _repository.GetListAsync();
                foreach (var dto in input)
                {
                    var select = queryList.Where(x => x.CalculationID == dto.CalculationID).FirstOrDefault();
                    var itemtype = select?.GetType();
                    var dtotype = dto.GetType();
                    if (select != null)
                    {
                        changeList.Add(select);
                        foreach (var prop in changeProps)
                        {
                            var itempropinfo = itemtype.GetProperty(prop);
                            var dtopropinfo = dtotype.GetProperty(prop);
                            if (itempropinfo != null && dtopropinfo != null)
                            {
                                var value = dtopropinfo.GetValue(dto);
                                // The DTO value is assigned as is, so the two property types must
                                // be compatible or SetValue throws.
                                itempropinfo.SetValue(select, value);
                            }
                        }
                    }
                }
            }
            else
            {
                changeList = ObjectMapper.Map<List<StormDesignFloodDto>, List<StormDesignFlood>>(input);
            }
            await _repository.UpdateManyAsync(changeList);
            var itemDtos = ObjectMapper.Map<List<StormDesignFlood>, List<StormDesignFloodDto>>(changeList);
            return new PagedResultDto<StormDesignFloodDto>(itemDtos.Count(), itemDtos);
        }


        /// <summary>
        /// Deletes entities mapped from the DTOs, not records loaded from the store, and returns
        /// true.
        /// </summary>
        public async Task<bool> DeleteList(List<StormDesignFloodDto> input)
        {
            await CheckDeletePolicyAsync();
            var items = ObjectMapper.Map<List<StormDesignFloodDto>, List<StormDesignFlood>>(input);
            await _repository.DeleteManyAsync(items);
            return true;
        }



        /// <summary>
        /// Runs ForecastSub on the mapped entity and returns its graph rows as DTOs. Nothing is
        /// persisted.
        /// </summary>
        public ActionResult<List<StormFloodRountingGraphDto>> ForecastCal(StormDesignFloodDto dto)
        {
            var model = ObjectMapper.Map<StormDesignFloodDto, StormDesignFlood>(dto);
            var datalist = model.ForecastSub();
            return ObjectMapper.Map<List<StormFloodRountingGraph>, List<StormFloodRountingGraphDto>>(datalist);
        }

        /// <summary>
        /// The id is the DesignStormResult's own Id, not a calculation ID. A null id returns false
        /// without touching the store. Otherwise the row is loaded, deleted and true is returned.
        /// </summary>
        public async Task<bool> DeleteDesignStormResult(Guid? id)
        {
            await CheckDeletePolicyAsync();
            if (id == null)
                return false;
            var dsr = await _designStormResultRepository.GetAsync((Guid)id);
            if (dsr != null)
                await _designStormResultRepository.DeleteAsync(dsr);
            return true;
        }
    }
}

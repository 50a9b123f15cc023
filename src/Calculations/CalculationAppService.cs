/*
 * Provides create, read, update and delete endpoints for Calculation entities on top of ABP's
 * CrudAppService, plus batch and save endpoints. Every read, update or delete of existing
 * calculations first passes the query through CommonAppService.FilterByCascadeIds. Single-item
 * operations build a query for the id, filter it, and call the base implementation only when a row
 * remains. The list endpoints share GetListAsync, which filters, sorts and pages, then maps its
 * page into lighter DTO shapes. Batch insert, batch update and SaveCalculation use the repository
 * directly and check permissions through attributes or explicit policy calls.
 */
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Entities;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using System;
using System.Linq.Dynamic.Core;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.Projects;
using Sylavex.CommonService.Organizations;
using Microsoft.AspNetCore.Authorization;
using Sylavex.ClassLibrary;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using System.Text.Json;
using Volo.Abp;
using Volo.Abp.Application.Services;
namespace Sylavex.EngineeringService.Calculations
{
    public class CalculationAppService : CrudAppService<Calculation, CalculationDto, Guid, GetInputDto, CreateUpdateCalculationDto, CreateUpdateCalculationDto>, ICalculationAppService
    {
        private readonly ICalculationRepository _repository;

        private Sylavex.EngineeringService.Commons.CommonAppService _commonAppService;
        private readonly IRepository<Project> _projectRepository;

        /// <summary>
        /// Get and GetList share one permission, while create, update and delete each need their
        /// own child permission.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "EngineeringService.Calculation";
        protected override string GetListPolicyName { get; set; } = "EngineeringService.Calculation";
        protected override string CreatePolicyName { get; set; } = "EngineeringService.Calculation.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.Calculation.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.Calculation.Delete";
        /// <summary>
        /// Passed as the second argument to every FilterByCascadeIds call in this class and never
        /// reassigned here, so all filtering uses the same setting.
        /// </summary>
        private bool flagCascadeId = false;

        public CalculationAppService(
            Sylavex.EngineeringService.Commons.CommonAppService commonAppService,
            IRepository<Project> projectRepository,
            ICalculationRepository repository) : base(repository)
        {
            // base(repository) gives CrudAppService the same repository, and this field keeps it
            // under its ICalculationRepository type for direct queries.
            _repository = repository;
            _commonAppService = commonAppService;
            _projectRepository = projectRepository;
        }

        public override async Task<CalculationDto> CreateAsync(CreateUpdateCalculationDto input)
        {
            // Creation is not filtered, so only the create permission checked by the base method
            // gates it.
            return await base.CreateAsync(input).ConfigureAwait(false);
        }

        public override async Task<CalculationDto> UpdateAsync(Guid id, CreateUpdateCalculationDto input)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = query.Where(x => x.Id == id);
            // The id query is filtered first, so a row the filter excludes counts as absent and
            // the base update never reaches it.
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);
            if (query.Count() != 0)
            {
                return await base.UpdateAsync(id, input).ConfigureAwait(false);
            }
            // A filtered-out or missing id yields null rather than an exception, so callers must
            // check the result.
            return null;
        }

        public override async Task DeleteAsync(Guid id)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = query.Where(x => x.Id == id);
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);
            // When the filter leaves nothing, the delete is skipped silently and the call still
            // completes normally.
            if (query.Count() != 0)
            {
                await base.DeleteAsync(id).ConfigureAwait(false);
            }
            return;
        }

        public override async Task<CalculationDto> GetAsync(Guid id)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = query.Where(x => x.Id == id);
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);
            if (query.Count() != 0)
            {
                return await base.GetAsync(id).ConfigureAwait(false);
            }
            return null;
        }

        public override async Task<PagedResultDto<CalculationDto>> GetListAsync(GetInputDto input)
        {
            // The base list method is not called, so the policy check it would make has to be made
            // here.
            await CheckGetListPolicyAsync();
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);
            query = FilterByInputFilter(query, input.Filter);

            if(!string.IsNullOrWhiteSpace(input.SelectTypes))
            {
                // SelectTypes is a JSON object such as {"CalculationType":"Beam"}, which keeps
                // only rows whose CalculationType is "Beam". System.Text.Json matches names
                // case-sensitively by default, so "calculationType" would apply no filter.
                var selectTypesDto = JsonSerializer.Deserialize<SelectTypesDto>(input.SelectTypes);
                if(!string.IsNullOrWhiteSpace(selectTypesDto.CalculationType))
                    query=query.Where(x=>x.CalculationType == selectTypesDto.CalculationType);
            }
            // Without a sort key, rows are ordered by CalculationNumber descending.
            // System.Linq.Dynamic.Core parses the Sorting string, so it must name real properties.
            if (input.Sorting.IsNullOrWhiteSpace())
                input.Sorting = "CalculationNumber DESC";
            query = query.OrderBy(input.Sorting);
            // The total is counted after filtering but before paging. For example, 45 matches with
            // SkipCount 20 and MaxResultCount 10 return items 21 to 30 with TotalCount 45.
            var totalCount = query.Count();
            var items = query.Skip(input.SkipCount).Take(input.MaxResultCount).ToList();
            var itemDtos = ObjectMapper.Map<List<Calculation>, List<CalculationDto>>(items);
            return new PagedResultDto<CalculationDto>(totalCount, itemDtos);
        }

        private class SelectTypesDto
        {
            public String CalculationType { set; get; }
            public String ArchiveStatus { set; get; }

        }

        /// <summary>
        /// Reuses GetListAsync, so filtering, sorting, paging and the policy check are the same;
        /// only the item shape changes.
        /// </summary>
        public async Task<PagedResultDto<CalculationSelectDto>> GetListSelectAsync(GetInputDto input)
        {
            var result = await GetListAsync(input).ConfigureAwait(false);
            var itemDtos = ObjectMapper.Map<List<CalculationDto>, List<CalculationSelectDto>>(result.Items.ToList());
            return new PagedResultDto<CalculationSelectDto>(result.TotalCount, itemDtos);
        }

        public async Task<PagedResultDto<CalculationTableDto>> GetListTableAsync(GetInputDto input)
        {
            var result = await GetListAsync(input).ConfigureAwait(false);
            var itemDtos = ObjectMapper.Map<List<CalculationDto>, List<CalculationTableDto>>(result.Items.ToList());
            return new PagedResultDto<CalculationTableDto>(result.TotalCount, itemDtos);
        }
        /// <summary>
        /// Builds a free-text filter over the listed property names, and returns the query
        /// unchanged when the filter is empty or whitespace.
        /// </summary>
        private static IQueryable<Calculation> FilterByInputFilter(IQueryable<Calculation> query, string inputFilter)
        {
            if (string.IsNullOrWhiteSpace(inputFilter))
                return query;
            var strings = new string[] { "Id", "ProjectID", "CalculationType", "CalculationLabel", "BuildingName", "SchemeName" };
            var expression = LambdaExpressionBuilder.GetCommonFilterExpression<Calculation>(strings, inputFilter);
            query = query.Where(expression);
            return query;
        }

        [Authorize("EngineeringService.Calculation.Create")]
        public async Task<PagedResultDto<CalculationDto>> PostList(List<CreateUpdateCalculationDto> input)
        {
            List<CreateUpdateCalculationDto> dtos = new List<CreateUpdateCalculationDto>();
            foreach (var dto in input)
            {
                // Keeps the first DTO for each CalculationNumber, so numbers A, B, A insert two
                // rows. Duplicates are only checked within this batch, not against stored rows.
                var temp = from x in dtos where x.CalculationNumber == dto.CalculationNumber select x;
                if (!temp.Any())
                {
                    dtos.Add(dto);
                }
            }
            var items = ObjectMapper.Map<List<CreateUpdateCalculationDto>, List<Calculation>>(dtos);
            await _repository.InsertManyAsync(items).ConfigureAwait(false);
            var itemDtos = ObjectMapper.Map<List<Calculation>, List<CalculationDto>>(items);
            // TotalCount is the number actually inserted, which is smaller than the input count
            // when duplicates were dropped.
            return new PagedResultDto<CalculationDto>(itemDtos.Count(), itemDtos);
        }

        [Authorize("EngineeringService.Calculation.Update")]
        public async Task<PagedResultDto<CalculationDto>> PutList(PutListDto input)
        {
            var changeProps = input.Props;
            var dtos = input.Dtos;

            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            // Matches are drawn only from the filtered query, so DTOs pointing at excluded or
            // missing rows are skipped without error.
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);

            List<Calculation> changeList = new List<Calculation>();
            if (changeProps != null)
            {
                Type type = typeof(Calculation);
                Type dtotype = typeof(CalculationDto);
                foreach (var item in dtos)
                {
                    Calculation select;
                    // FlagGuid, true by default, matches on Id; false matches on CalculationNumber
                    // and takes the first row found.
                    if (input.FlagGuid)
                        select = query.FirstOrDefault(x => x.Id == item.Id);
                    else
                        select = query.FirstOrDefault(x => x.CalculationNumber == item.CalculationNumber);
                    if (select != null) 
                    {
                        changeList.Add(select);
                        foreach (var prop in changeProps)
                        {
                            // Copies only properties named in Props that both Calculation and
                            // CalculationDto declare under that exact, case-sensitive name. For
                            // example, Props ["BuildingName","Foo"] copies BuildingName and
                            // ignores Foo.
                            PropertyInfo propinfo = type.GetProperty(prop);
                            PropertyInfo dtopropinfo = dtotype.GetProperty(prop);
                            if (propinfo != null && dtopropinfo != null)
                            {
                                var value = dtopropinfo.GetValue(item);
                                propinfo.SetValue(select, value);
                            }
                        }
                    }
                }
            }
            else
            {
                // Without Props, the whole DTO is mapped onto each entity matched by Id, and
                // FlagGuid has no effect.
                foreach (var dto in dtos)
                {
                    var change = query.FirstOrDefault(x => x.Id == dto.Id);
                    if (change != null)
                    {
                        ObjectMapper.Map(dto, change);
                        changeList.Add(change);
                    }
                }
            }
            // All matched entities are saved in one call, and the returned page shows them after
            // the changes.
            await _repository.UpdateManyAsync(changeList).ConfigureAwait(false);
            var itemDtos = ObjectMapper.Map<List<Calculation>, List<CalculationDto>>(changeList);
            return new PagedResultDto<CalculationDto>(itemDtos.Count(), itemDtos);
        }

        public class PutListDto
        {
            public List<CalculationDto> Dtos { set; get; }
            /// <summary>
            /// Null selects full mapping; an array makes PutList copy only the listed properties.
            /// </summary>
            public String[] Props { set; get; } = null;
            public Boolean FlagGuid { set; get; } = true;
        }

        [Authorize("EngineeringService.Calculation.Delete")]
        private async Task<bool> DeleteList([FromBody] List<CalculationDto> input)
        {
            // The DTOs become new entity instances that are filtered in memory, so only the
            // entries the filter keeps reach DeleteManyAsync.
            var items = ObjectMapper.Map<List<CalculationDto>, List<Calculation>>(input);
            var query = items.AsQueryable();
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);
            
            await _repository.DeleteManyAsync(query).ConfigureAwait(false);
            return true;
        }

        public async Task<CalculationDto> SaveCalculation(CalculationDto input)
        {
            // A missing or empty ProjectID is replaced by the project with a fixed ProjectNumber.
            // If no such project exists, both ProjectID and ProjectNameShort become null.
            if(input.ProjectID == null || input.ProjectID == Guid.Empty)
            {
                string ProjectNumber = "XM-2023-01";
                var project =  (await _projectRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x=>x.ProjectNumber == ProjectNumber);
                input.ProjectID = project?.Id;
                input.ProjectNameShort = project?.ProjectNameShort;
            }
            // An empty Id means create; any other Id is treated as an update of an existing row.
            if (input.Id == Guid.Empty)
            {
                await CheckCreatePolicyAsync();
                var item = await _repository.InsertAsync(ObjectMapper.Map<CalculationDto, Calculation>(input)).ConfigureAwait(false);
                // The generated Id is written back so the returned DTO identifies the new row; no
                // other stored values are copied back.
                input.Id = item.Id;
            }
            else
            {
                await CheckUpdatePolicyAsync();
                var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
                query = query.Where(x => x.Id == input.Id);
                query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);
                // Unlike UpdateAsync, a row the filter excludes raises EntityNotFoundException
                // instead of returning null.
                if (query.Count() == 0)
                {
                    throw new EntityNotFoundException(typeof(Calculation), input.Id);
                }
                // The entity is loaded by id so that ObjectMapper can overwrite its fields in
                // place before the update.
                var exist = await _repository.GetAsync(input.Id).ConfigureAwait(false);
                ObjectMapper.Map(input, exist);
                await _repository.UpdateAsync(exist).ConfigureAwait(false);
            }
            // Returns the input DTO, with any filled-in Id and project fields, rather than a fresh
            // mapping of the stored entity.
            return input;
        }

    }
 
}

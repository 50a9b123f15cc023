/*
 * Exposes CRUD and batch operations for Project records on top of the framework's CrudAppService.
 * Single-record reads, updates and deletes first check that the record survives
 * CommonAppService.FilterByCascadeIds, and only then hand off to the base implementation.
 * GetListAsync builds one query in stages: cascade filter, free-text filter, JSON-encoded select
 * types, sorting, then paging. The select and table list endpoints reuse it and only remap the
 * results. The batch endpoints read or write many entities through the repository directly.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ClassLibrary;
using Sylavex.CommonService.Organizations;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.Projects.Dtos;
using System.Linq.Dynamic.Core;
using System.Text.Json;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.Security;

namespace Sylavex.EngineeringService.Projects;

public class ProjectAppService : CrudAppService<Project, ProjectDto, Guid, GetInputDto, CreateUpdateProjectDto, CreateUpdateProjectDto>, IProjectAppService
{
/// <summary>
/// Single and list reads share one permission; create, update and delete each need their own,
/// checked by the base CrudAppService methods.
/// </summary>
protected override string GetPolicyName { get; set; } = "EngineeringService.Project";
protected override string GetListPolicyName { get; set; } = "EngineeringService.Project";
protected override string CreatePolicyName { get; set; } = "EngineeringService.Project.Create";
protected override string UpdatePolicyName { get; set; } = "EngineeringService.Project.Update";
protected override string DeletePolicyName { get; set; } = "EngineeringService.Project.Delete";

private readonly IProjectRepository _repository;
private CommonAppService _commonAppService;
/// <summary>
/// Passed unchanged to every FilterByCascadeIds call and never reassigned in this class.
/// </summary>
private bool flagCascadeId = true;

public ProjectAppService(
    CommonAppService commonAppService,
    IProjectRepository repository) : base(repository)
{
    _repository = repository;
    _commonAppService = commonAppService;
}

/// <summary>
/// Delegates straight to the base method, so creation applies no cascade filter.
/// </summary>
public override async Task<ProjectDto> CreateAsync(CreateUpdateProjectDto input)
{
    var res = await base.CreateAsync(input).ConfigureAwait(false);
    return res;
}

public override async Task<ProjectDto> UpdateAsync(Guid id, CreateUpdateProjectDto input)
{
    var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
    query = query.Where(x => x.Id == id);
    // Restricting to the id before filtering means the count is 0 or 1. A record outside the
    // filter makes this return null without updating.
    query = await _commonAppService.FilterByCascadeIds<Project>(query, flagCascadeId).ConfigureAwait(false);
    if (query.Count() == 0) return null;

    var res = await base.UpdateAsync(id, input).ConfigureAwait(false);
    return res;
}

public override async Task DeleteAsync(Guid id)
{

    var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
    query = query.Where(x => x.Id == id);
    query = await _commonAppService.FilterByCascadeIds<Project>(query, flagCascadeId).ConfigureAwait(false);
    // A record that is filtered out is skipped silently rather than raising an error.
    if (query.Count() == 0) return;

    await base.DeleteAsync(id).ConfigureAwait(false);
}

public override async Task<ProjectDto> GetAsync(Guid id)
{
    var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
    query = query.Where(x => x.Id == id);
    query = await _commonAppService.FilterByCascadeIds<Project>(query, flagCascadeId).ConfigureAwait(false);
    if (query.Count() == 0) return null;

    var select = await base.GetAsync(id).ConfigureAwait(false);
    return select;
}

public override async Task<PagedResultDto<ProjectDto>> GetListAsync(GetInputDto input)
{
    // Called explicitly because this override builds its own query instead of calling the base
    // method.
    await CheckGetListPolicyAsync();
    var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
    query = await _commonAppService.FilterByCascadeIds<Project>(query, flagCascadeId).ConfigureAwait(false);
    query = FilterByInputFilter(query, input.Filter);

    if (!string.IsNullOrWhiteSpace(input.SelectTypes))
    {
        // Default serializer options match property names case-sensitively, so the JSON keys must
        // be spelled DepartmentId and ArchiveStatus.
        var selectTypesDto = JsonSerializer.Deserialize<SelectTypesDto>(input.SelectTypes);
        if (!string.IsNullOrWhiteSpace(selectTypesDto.ArchiveStatus))
        {
            // Only these two exact labels narrow by FlagArchive; any other non-blank value leaves
            // the query unchanged.
            if (selectTypesDto.ArchiveStatus == "已归档")
            {
                query = query.Where(x => x.FlagArchive == true);
            }

            if (selectTypesDto.ArchiveStatus == "未归档")
            {
                query = query.Where(x => x.FlagArchive == false);
            }
        }

        if (!string.IsNullOrWhiteSpace(selectTypesDto.DepartmentId))
        {
            // Guid.Parse throws on a malformed id rather than ignoring it.
            var depId = Guid.Parse(selectTypesDto.DepartmentId);
            query = query.Where(x => x.OrganizationId == depId);
        }
    }

    if (input.Sorting.IsNullOrWhiteSpace()) input.Sorting = "ProjectNumber DESC";
    // Dynamic LINQ parses the sorting string, so it must name Project properties.
    query = query.OrderBy(input.Sorting);

    // Counted after filtering but before paging, so the total reflects every match. For example,
    // SkipCount 20 and MaxResultCount 10 return items 21 to 30 along with the full count.
    var totalCount = query.Count();
    var items = query.Skip(input.SkipCount).Take(input.MaxResultCount).ToList();

    var itemDtos = ObjectMapper.Map<List<Project>, List<ProjectDto>>(items);

    return new PagedResultDto<ProjectDto>(totalCount, itemDtos);
}

class SelectTypesDto
{
    public string DepartmentId { get; set; }
    public string ArchiveStatus { get; set; }
}

public async Task<PagedResultDto<ProjectSelectDto>> GetListSelectAsync(GetInputDto input)
{
    // Reuses every filter and the paging of GetListAsync; only the item shape changes, and
    // TotalCount is carried over.
    var result = await GetListAsync(input).ConfigureAwait(false);
    var itemDtos = ObjectMapper.Map<List<ProjectDto>, List<ProjectSelectDto>>(result.Items.ToList());
    return new PagedResultDto<ProjectSelectDto>(result.TotalCount, itemDtos);
}

public async Task<PagedResultDto<ProjectTableDto>> GetListTableAsync(GetInputDto input)
{
    var result = await GetListAsync(input).ConfigureAwait(false);
    var itemDtos = ObjectMapper.Map<List<ProjectDto>, List<ProjectTableDto>>(result.Items.ToList());
    return new PagedResultDto<ProjectTableDto>(result.TotalCount, itemDtos);
}

private static IQueryable<Project> FilterByInputFilter(IQueryable<Project> query, string inputFilter)
{
    if (string.IsNullOrWhiteSpace(inputFilter)) return query;

    // The text is matched against these four properties through LambdaExpressionBuilder.
    var properties = new string[] { "Id", "ProjectNumber", "ProjectName", "ProjectNameShort" };
    var filter = LambdaExpressionBuilder.GetCommonFilterExpression<Project>(properties, inputFilter);
    query = query.Where(filter);

    return query;
}

/// <summary>
/// Props null means whole-record mapping by Id. Otherwise only the named properties are copied, and
/// FlagGuid chooses Id or ProjectNumber as the lookup key.
/// </summary>
public class PutListDto
{
    public List<ProjectDto> Dtos { get; set; }
    public string[] Props { get; set; } = null;
    public bool FlagGuid { get; set; } = true;
}

[Authorize("EngineeringService.Project.Create")]
public async Task<PagedResultDto<ProjectDto>> PostList(List<CreateUpdateProjectDto> input)
{
    var dtos = new List<CreateUpdateProjectDto>();

    foreach (var dto in input)
    {
        // Keeps the first entry for each ProjectName. For input names A, B, A, two projects are
        // inserted with the first A's data. Duplicates are removed only within the input list.
        var temp = dtos.Where(x => x.ProjectName == dto.ProjectName);
        if (!temp.Any())
        {
            dtos.Add(dto);
        }
    }

    var items = ObjectMapper.Map<List<CreateUpdateProjectDto>, List<Project>>(dtos);
    await _repository.InsertManyAsync(items).ConfigureAwait(false);
    var itemDtos = ObjectMapper.Map<List<Project>, List<ProjectDto>>(items);

    // The count is the number of rows inserted after duplicates are removed.
    return new PagedResultDto<ProjectDto>(itemDtos.Count(), itemDtos);
}

[Authorize("EngineeringService.Project.Update")]
public async Task<PagedResultDto<ProjectDto>> PutList(PutListDto input)
{
    var changeProps = input.Props;
    var dtos = input.Dtos;

    var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
    // Lookups run against this filtered query, so entities outside the cascade filter are never
    // changed.
    query = await _commonAppService.FilterByCascadeIds<Project>(query, flagCascadeId).ConfigureAwait(false);

    var changeList = new List<Project>();
    if (changeProps != null)
    {
        var type = typeof(Project);
        var dtotype = typeof(ProjectDto);
        var updatetype = typeof(CreateUpdateProjectDto);
        foreach (var item in dtos)
        {
            Project select;
            if (input.FlagGuid)
                select = query.FirstOrDefault(x => x.Id == item.Id);
            else
                select = query.FirstOrDefault(x => x.ProjectNumber == item.ProjectNumber);
            if (select != null)
            {
                changeList.Add(select);
                foreach (var prop in changeProps)
                {
                    // A property is copied only if it exists on all three types and the Project
                    // setter is public. GetProperty matches names case-sensitively.
                    if (string.IsNullOrWhiteSpace(prop) || updatetype.GetProperty(prop) == null) continue;
                    var propinfo = type.GetProperty(prop);
                    var dtopropinfo = dtotype.GetProperty(prop);
                    if (propinfo != null && dtopropinfo != null && propinfo.SetMethod != null && propinfo.SetMethod.IsPublic)
                    {
                        var value = dtopropinfo.GetValue(item);
                        // The value is copied as is; a type mismatch between the DTO and entity
                        // property makes SetValue throw.
                        propinfo.SetValue(select, value);
                    }
                }
            }
        }
    }
    else
    {
        foreach (var dto in dtos)
        {
            // This path always matches by Id, regardless of FlagGuid.
            var change = query.FirstOrDefault(x => x.Id == dto.Id);
            if (change != null)
            {
                // Overwrites the tracked entity with every mapped field from the DTO.
                ObjectMapper.Map<ProjectDto, Project>(dto, change);
                changeList.Add(change);
            }
        }
    }

    // Only entities that were found are saved and returned.
    await _repository.UpdateManyAsync(changeList).ConfigureAwait(false);
    var itemDtos = ObjectMapper.Map<List<Project>, List<ProjectDto>>(changeList);

    return new PagedResultDto<ProjectDto>(itemDtos.Count(), itemDtos);
}

[Authorize("EngineeringService.Project.Delete")]
private async Task<bool> DeleteList([FromBody] List<ProjectDto> input)
{
    var items = ObjectMapper.Map<List<ProjectDto>, List<Project>>(input);

    var query = items.AsQueryable();
    query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);

    await _repository.DeleteManyAsync(query).ConfigureAwait(false);
    return true;
}

public async Task<bool> InitProject()
{
    var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
    // Seeds only when the repository query returns no rows, so repeated calls add nothing and
    // return false.
    if (query.Count() == 0)
    {
        var dto = new CreateUpdateProjectDto();
        dto.ProjectNumber = "XM-2023-00";
        dto.ProjectNameShort = "验证项目";
        dto.ProjectName = dto.ProjectNameShort;
        // Goes through CreateAsync, so the create permission applies to seeding.
        await CreateAsync(dto).ConfigureAwait(false);
        dto = new CreateUpdateProjectDto();
        dto.ProjectNumber = "XM-2023-01";
        dto.ProjectNameShort = "测试项目";
        dto.ProjectName = dto.ProjectNameShort;
        await CreateAsync(dto).ConfigureAwait(false);

        return true;
    }
    return false;
}
}

/*
 * Application service for engineering projects, calculations, design-storm results and
 * stage–storage (Z–V) curves, built on ABP repositories and the object mapper. Most methods read
 * or write one repository and map entities to DTOs. FilterByCascadeIds narrows any ICascadedId
 * query to the organisations of the signed-in user, using their roles and organisation links.
 * Curve points saved by PostCurveZavList are found again by calculation ID or scheme name, and
 * GetZV interpolates storage from them. The two maintenance methods prune dense curves and purge
 * soft-deleted points. The last three methods fill in rainfall and peak-discharge calculation
 * objects.
 */
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.Calculations;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.CommonService.Organizations;
using Sylavex.CommonService.Users;
using Sylavex.EngineeringService.CurveZavs;
using Sylavex.EngineeringService.CurveZavs.Dtos;
using Sylavex.EngineeringService.Permissions;
using Sylavex.EngineeringService.Projects;
using Sylavex.EngineeringService.Projects.Dtos;
using Sylavex.EngineeringService.StormDesignFloods;
using Sylavex.EngineeringService.StormDesignFloods.Dtos;
using Sylavex.EngineeringService.commons;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;

namespace Sylavex.EngineeringService.Commons
{
    public class CommonAppService : EngineeringServiceAppService, ICommonAppService
    {
        private bool                                                flagCascadeId = true;
        private readonly IRepository<Organization, Guid>            _orgRepository;
        private readonly IRepository<UserOrganization>              _userOrgsRepository;

        private readonly IRepository<Project>                       _projectRepository;
        private readonly IRepository<Calculation>                   _calculationRepository;
        private readonly IRepository<DesignStormResult>             _designStormResultRepository;
        private readonly IRepository<CurveZav>                      _curveZavRepository;

        /// <summary>
        /// Used only by DeleteHardZav, which turns off the soft-delete filter so rows already
        /// marked deleted can be read.
        /// </summary>
        private readonly IDataFilter                                _dataFilter;
        protected IdentityUserManager                               UserManager { get; }

        public CommonAppService(
             IdentityUserManager userManager
            , IRepository<Organization, Guid> orgRepository
            , IRepository<UserOrganization> userOrgsRepository
            , IRepository<Project> projectRepository
            , IRepository<Calculation> calculationRepository
            , IRepository<DesignStormResult> designStormResultRepository
            , IRepository<CurveZav> curveZavRepository
            , IDataFilter dataFilter
            , ICalculationRepository repository)
        {
            _dataFilter = dataFilter;
            UserManager = userManager;
            _orgRepository = orgRepository;
            _userOrgsRepository = userOrgsRepository;
            _projectRepository = projectRepository;
            _calculationRepository = calculationRepository;
            _designStormResultRepository = designStormResultRepository;
            _curveZavRepository = curveZavRepository;
        }


        public Task<CommonDto> GetSampleAsync()
        {
            return Task.FromResult(new CommonDto { Value = 42 });
        }

        /// <summary>
        /// Returns the same value as GetSampleAsync, but only to an authenticated caller.
        /// </summary>
        [Authorize]
        public Task<CommonDto> GetAuthorizedAsync()
        {
            return Task.FromResult(new CommonDto { Value = 42 });
        }

        public string ExportModelDtoFromUpload(IFormFile file, string modelName = "CurveZav")
        {
            // Hands the upload to the shared library under the service name "EngineeringService"
            // and the chosen model name, which defaults to "CurveZav"; the library's string result
            // is passed back unchanged.
            return SylavexClassLibrary.ExportModelDtoFromUpload("EngineeringService", modelName, file, true);
        }
        private async Task<List<string>> GetCurrentUserCascadeIds()
        {
            // The identity user is looked up by the email of the current session, so the user
            // links below are keyed by that user's Id.
            var currentUser = await UserManager.FindByEmailAsync(CurrentUser.Email).ConfigureAwait(false);
            // The user's organisation IDs come from the user–organisation link table; a user with
            // no links gives an empty list.
            var orgIds = (await _userOrgsRepository.GetQueryableAsync().ConfigureAwait(false))
                .Where(_ => _.UserId == currentUser.Id)
                .Select(_=>_.OrganizationId)
                .ToList();
            // Dynamic LINQ turns "it.Id in @0" into an IN filter over orgIds; each matching
            // organisation gives its CascadeId path string.
            var cascadedIds = (await _orgRepository.GetQueryableAsync().ConfigureAwait(false))
                .Where("it.Id in @0 ",orgIds)
                .Select(x=>x.CascadeId)
                .ToList();
            if (cascadedIds == null) cascadedIds = new List<string>(1) {".x."};
            return cascadedIds;
        }

        private async Task<IList<string>> GetCurrentUserRoles()
        {
            // Same email lookup as GetCurrentUserCascadeIds; the role names are what
            // FilterByCascadeIds checks for "admin".
            var currentUser = await UserManager.FindByEmailAsync(CurrentUser.Email).ConfigureAwait(false);
            var currentRoles = await UserManager.GetRolesAsync(currentUser).ConfigureAwait(false);
            return currentRoles;
        }
        /// <summary>
        /// 过滤CascadeIds
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query"></param>
        /// <param name="flagCascadeId"></param>
        /// <returns></returns>
        public async Task<IQueryable<T>> FilterByCascadeIds<T>(IQueryable<T> query, bool flagCascadeId = true) where T : ICascadedId
        {
            // Get the current user's role information.
            var currentUserRoles = await GetCurrentUserRoles().ConfigureAwait(false);
            // The role check is an exact, case-sensitive match on "admin", and it overrides
            // whatever the caller passed, so admins always get the query back unfiltered.
            if (currentUserRoles.Where(x => x.Equals("admin")).Count() > 0) flagCascadeId = false;
            if (!flagCascadeId) return query;
            // Fetch the current user's CascadeIds.
            var currentUserCascadeIds = await GetCurrentUserCascadeIds().ConfigureAwait(false);
            // A fixed extra cascade id is added to every non-admin user's list, so items under it
            // stay visible even to a user with no organisations.
            currentUserCascadeIds.Add(".0.0007.");
            // Apply the filter IN the query itself so EF Core translates it to SQL.
            // We query all items where cascadeId in current user's cascadeIds
            // Items where cascadeId is null must be included too.
            query = query.Where(x =>
                currentUserCascadeIds.Any(cascadeId =>
                    !string.IsNullOrEmpty(x.CascadeId) &&
                    x.CascadeId.Contains(cascadeId)) ||
                x.CascadeId == null);
            // Contains is a substring test, so an item's path is kept when it includes any of the
            // user's paths: a user path ".0.1." keeps items with ".0.1." or ".0.1.3.". The query
            // stays deferred and the caller runs it.
            return query;
        }


        public async Task<ProjectDto> GetProject(Guid? id)
        {
            Project project;
            // A null or empty id falls back to one fixed project number; if no project has that
            // number, a null entity reaches the mapper.
            if (id == Guid.Empty || id==null)
            {
                string ProjectNumber = "XM-2023-01";
                project = (await _projectRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.ProjectNumber == ProjectNumber);
            }
            else
            {
                project = (await _projectRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.Id == id);
            }
            var resultModel = ObjectMapper.Map<Project, ProjectDto>(project);
            return resultModel;
        }
        public async Task<CalculationDto> GetCalculation(Guid? calId)
        {
            var model = await _calculationRepository.FirstOrDefaultAsync(x => x.Id == calId).ConfigureAwait(false);
            if (model == null) return null;
            var resultModel = ObjectMapper.Map<Calculation, CalculationDto>(model);
            return resultModel;
        }
        public async Task<CalculationDto> SaveCalculation(CalculationDto input)
        {
            // Without a project, the calculation is tied to the fixed fallback project; if that
            // project is missing, ProjectID and ProjectNameShort both end up null.
            if (input.ProjectID == null || input.ProjectID == Guid.Empty)
            {
                string ProjectNumber = "XM-2023-01";
                var project = (await _projectRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.ProjectNumber == ProjectNumber);
                input.ProjectID = project?.Id;
                input.ProjectNameShort = project?.ProjectNameShort;
            }
            // New Entity Insert
            if (input.Id == Guid.Empty)
            {
                // An empty Id means a new row; the generated key is copied back so the caller can
                // use the returned DTO for later updates.
                var returnData = await _calculationRepository.InsertAsync(ObjectMapper.Map<CalculationDto, Calculation>(input)).ConfigureAwait(false);
                input.Id = returnData.Id;
                return input;
            }
            // GetAsync throws ABP's EntityNotFoundException when no row has this Id, so an update
            // of a missing calculation fails instead of inserting.
            var updateCalculation = await _calculationRepository.GetAsync(x => x.Id == input.Id).ConfigureAwait(false);
            // Maps onto the loaded entity rather than a new one, so columns not carried by the DTO
            // keep their stored values.
            ObjectMapper.Map<CalculationDto, Calculation>(input, updateCalculation);
            await _calculationRepository.UpdateAsync(updateCalculation).ConfigureAwait(false);
            return input;
        }
        public async Task<bool> DeleteCalculation(Guid? id)
        {
            // Only a null id gives false; an id with no matching row still returns true.
            if (id == null) return false;
            var model = await _calculationRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
            if (model != null) await _calculationRepository.DeleteAsync(model).ConfigureAwait(false);
            return true;
        }
        public async Task<PagedResultDto<CalculationDto>> PostCalculationList(List<CreateUpdateCalculationDto> input)
        {
            var items = ObjectMapper.Map<List<CreateUpdateCalculationDto>, List<Calculation>>(input);
            // Ids are set on the entity instances during insert, so the DTOs mapped from them
            // afterwards carry the new keys.
            await _calculationRepository.InsertManyAsync(items).ConfigureAwait(false);
            var itemDtos = ObjectMapper.Map<List<Calculation>, List<CalculationDto>>(items);
            return new PagedResultDto<CalculationDto>(itemDtos.Count(), itemDtos);
        }

        /// <summary>
        /// 获取计算列表
        /// </summary>
        /// <param name="projectid">项目ID</param>
        /// <returns></returns>
        public async Task<PagedResultDto<CalculationDto>> GetCalculationList(Guid projectid)
        {
            // Loads every calculation of the project; the result is not paged, and TotalCount
            // equals the number of items returned.
            var items = (await _calculationRepository.GetQueryableAsync().ConfigureAwait(false))
                .Where(x => x.ProjectID== projectid)
                .ToList();
            var itemDtos = ObjectMapper.Map<List<Calculation>, List<CalculationDto>>(items);
            return new PagedResultDto<CalculationDto>(itemDtos.Count(), itemDtos);
        }

        /// <summary>
        /// 根据计算ID查询计算成果数据
        /// </summary>
        /// <param name="calId">计算ID</param>
        /// <returns></returns>
        public async Task<DesignStormResultDto> GetDesignStormResult(Guid? calId)
        {
            // Results are keyed by calculation, and the first match is taken; a calculation with
            // no result gives null.
            var dsr = await _designStormResultRepository.FirstOrDefaultAsync(x => x.CalculationID== calId).ConfigureAwait(false);
            if (dsr == null) return null;
            var rdDsr  = ObjectMapper.Map<DesignStormResult, DesignStormResultDto>(dsr);
            return rdDsr;
        }
        /// <summary>
        /// 根据计算ID更新计算成果数据
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<DesignStormResultDto> SaveDesignStormResult(CreateUpdateDesignStormResultDto input)
        {
            // At most one result per calculation is kept: it is inserted when none exists,
            // otherwise the input is mapped onto the stored one.
            var dsr = await _designStormResultRepository.FirstOrDefaultAsync(x => x.CalculationID== input.CalculationID).ConfigureAwait(false);
           // No UpdateAsync call is made for the existing row; the mapped values go onto the
           // entity loaded a line earlier.
           if (dsr==null) dsr = await _designStormResultRepository.InsertAsync(ObjectMapper.Map<CreateUpdateDesignStormResultDto, DesignStormResult>(input)).ConfigureAwait(false);
           else dsr = ObjectMapper.Map<CreateUpdateDesignStormResultDto, DesignStormResult>(input,dsr);
            return ObjectMapper.Map<DesignStormResult, DesignStormResultDto>(dsr);
        }
        /// <summary>
        /// 插入ZAV
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<PagedResultDto<CurveZavDto>> PostCurveZavList(List<CreateUpdateCurveZavDto> input)
        {
            // The whole list replaces the curve of the calculation named by its first item, so all
            // items are expected to share that CalculationID.
            var items = ObjectMapper.Map<List<CreateUpdateCurveZavDto>, List<CurveZav>>(input);
            if (items.Count > 0)
            {
                // Nullable.Value throws InvalidOperationException if the first item has no
                // CalculationID.
                var calId=items[0].CalculationID.Value;
                var query = await _curveZavRepository.GetQueryableAsync().ConfigureAwait(false);
                var delItem = query.Where(x => x.CalculationID == calId).ToList();
                // Old points are deleted before the new ones are inserted, so a repeated post
                // gives one curve, not duplicates.
                if (delItem.Count > 0)  await _curveZavRepository.DeleteManyAsync(delItem).ConfigureAwait(false);
            }
            // An empty input list skips the delete and inserts nothing.
            await _curveZavRepository.InsertManyAsync(items).ConfigureAwait(false);
            var itemDtos = ObjectMapper.Map<List<CurveZav>, List<CurveZavDto>>(items);
            return new PagedResultDto<CurveZavDto>(itemDtos.Count(), itemDtos);
        }

        /// <summary>
        /// 水库信息
        /// </summary>
        /// <param name="stcd">水库编码</param>
        /// <returns></returns>
        public async Task<List<CurveZavDto>> GetCurveZavByStcd(string stcd)
        {
            var dtoList = new List<CurveZavDto>();
            var zvquery= await _curveZavRepository.GetQueryableAsync().ConfigureAwait(false);
            var calquery = await _calculationRepository.GetQueryableAsync().ConfigureAwait(false);
            // The station code is matched against the calculation's SchemeName; when several
            // match, FirstOrDefault takes an unspecified one.
            var cal = calquery.Where(x => x.SchemeName== stcd).FirstOrDefault();
            if (cal!=null)
            {
                // Points are sorted by level Z, so the returned curve runs from low to high water
                // level.
                var zvpoints = zvquery.Where(x => x.CalculationID == cal.Id).OrderBy(x => x.Z);
                if (zvpoints.Any())
                {
                    dtoList = ObjectMapper.Map<List<CurveZav>, List<CurveZavDto>>(zvpoints.ToList());
                }
            }
            return dtoList;
        }

        /// <summary>
        /// 计算库容
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<List<SkZvDto>> InterSkZvList(List<SkZvDto> input)
        {
            // Each DTO is filled in place, one after another, so the returned list is the same
            // list instance as the input.
            foreach (var dto in input)
            {
                await InterSkZv(dto).ConfigureAwait(false);
            }
            return input;
        }

        /// <summary>
        /// 计算库容
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public async Task<SkZvDto> InterSkZv(SkZvDto dto)
        {
            var zvquery = await _curveZavRepository.GetQueryableAsync().ConfigureAwait(false);
            var calquery = await _calculationRepository.GetQueryableAsync().ConfigureAwait(false);
            // Same lookup as GetCurveZavByStcd; if there is no calculation or it has no points,
            // the capacity fields keep their incoming values.
            var cal = calquery.Where(x => x.SchemeName == dto.stcd).FirstOrDefault();
            if (cal != null)
            {
                var zvpoints = zvquery.Where(x => x.CalculationID == cal.Id).OrderBy(x => x.Z);
                if (zvpoints.Any())
                {
                    // Each of the six level fields is turned into its matching capacity by
                    // interpolating on the same curve.
                    dto.rsCapStart = GetZV(dto.rsLevelStart, zvpoints);
                    dto.rsCapEnd = GetZV(dto.rsLevelEnd, zvpoints);
                    dto.rsCapStartMax = GetZV(dto.rsLevelStartMax, zvpoints);
                    dto.rsCapMax = GetZV(dto.rsLevelMax, zvpoints);
                    dto.rsCapMin = GetZV(dto.rsLevelMin, zvpoints);
                    dto.rsCapFloodControl = GetZV(dto.rsLevelFloodControl, zvpoints);
                }
            }
            return dto;
        }

        /// <summary>
        /// Interpolates storage V for a level z between the nearest points below and above it; each
        /// call runs two database queries.
        /// </summary>
        private double GetZV(double z,IQueryable<CurveZav> zavs)
        {
            double rValue = 0;
            var zP1 = zavs.Where(x => x.Z <= z).OrderByDescending(x=>x.Z).FirstOrDefault();
            var zP2 = zavs.Where(x => x.Z >= z).OrderBy(x => x.Z).FirstOrDefault();
            // A level outside the curve's Z range lacks one of the two neighbours, and the method
            // returns 0.
            if (zP1 != null && zP2 != null)
            {
                // When z hits a point exactly, both neighbours are that point; returning its V
                // directly avoids dividing by zero in the formula below.
                if (z == zP1.Z) rValue = zP1.V;
                else
                {
                    // Linear interpolation: with points (Z=10, V=100) and (Z=12, V=140), z=11
                    // gives 100 + 1 × 40 / 2 = 120.
                    rValue = zP1.V + (z - zP1.Z) * (zP2.V - zP1.V) / (zP2.Z - zP1.Z);
                }
            }
            // Rounded to three decimals, so 120.04567 becomes 120.046.
            return Math.Round(rValue,3);
        }
        public async Task<PagedResultDto<CalculationDto>> GetZavNums()
        {
            // Only calculations of this one fixed project are counted.
            Guid pid = new Guid("3a0e9c40-0f2b-8fbe-531f-95f7bb15cd11");
            var calList = (await _calculationRepository.GetQueryableAsync().ConfigureAwait(false))
               .Where(x => x.ProjectID == pid).ToList();
            foreach (var cal in calList)
            {
                // The point count is written as a string into CalculationNumber of each loaded
                // entity before mapping, so the returned DTOs carry counts, not their stored
                // numbers; one count query runs per calculation.
                cal.CalculationNumber = (await _curveZavRepository.GetQueryableAsync().ConfigureAwait(false))
                    .Where(x=>x.CalculationID==cal.Id).Count().ToString();
            }
            var itemDtos = ObjectMapper.Map<List<Calculation>, List<CalculationDto>>(calList);
            return new PagedResultDto<CalculationDto>(itemDtos.Count(), itemDtos);
        }

        public async Task<bool> DeleteStreamlineZav()
        {
            // Works on the same fixed project as GetZavNums; if that project is missing it returns
            // false and changes nothing.
            Guid id = new Guid("3a0e9c40-0f2b-8fbe-531f-95f7bb15cd11");
            var projectQuery=await _projectRepository.GetQueryableAsync().ConfigureAwait(false);
            var project = projectQuery.FirstOrDefault(x => x.Id == id);
            if (project == null) return false;
            var calList = (await _calculationRepository.GetQueryableAsync().ConfigureAwait(false))
                .Where(x => x.ProjectID == project.Id).ToList();
            int iCount = 0;
            foreach (var cal in calList)
            {
                var zavs = (await _curveZavRepository.GetQueryableAsync().ConfigureAwait(false))
                    .Where(x => x.CalculationID == cal.Id)
                    .OrderBy(x => x.Z)
                    .ToList();
                if (zavs.Count > 0)
                {
                    int zavsum = zavs.Count();
                    double zmax = zavs.Max(x => x.Z);
                    double zmin = zavs.Min(x => x.Z);
                    List<CurveZav> newZavs = new List<CurveZav>();
                    // A curve is thinned only when it has more than 10 points per unit of Z. Z
                    // from 100 to 102 in steps of 0.1 gives 21 points over a range of 2, and 21 /
                    // 2 = 10.5 passes.
                    if (zmax != zmin && zavsum / (zmax - zmin) > 10)
                    {
                        foreach (var zav in zavs)
                        {
                            // The lowest and highest points are always kept, even when their
                            // levels are not whole numbers.
                            if (zav.Z == zmax || zav.Z == zmin) newZavs.Add(zav);
                            else
                            {
                                // Between the ends, only points at whole-number levels survive; in
                                // the example that keeps 100, 101 and 102.
                                if (zav.Z==(int)zav.Z) newZavs.Add(zav);
                            }
                        }
                        // Pruning goes ahead only if the kept points number at least the Z range,
                        // so a curve with few whole-number levels is left whole; in the example 3
                        // ≥ 2.
                        if (newZavs.Count>= (zmax - zmin))
                        {
                            iCount++;
                            foreach (var zav in newZavs)
                            {
                                // The kept points are removed from the loaded list, so what
                                // remains (18 points in the example) is exactly what gets deleted.
                                zavs.Remove(zav);
                            }
                            await _curveZavRepository.DeleteManyAsync(zavs).ConfigureAwait(false);
                        }
                    }
                }
            }
            // Returns true whenever the project exists, even if no curve met the thinning rules;
            // iCount is never returned.
            return true;
        }

        public async Task<bool> DeleteHardZav()
        {
            // The filter is restored when the using block ends, so other queries in the request
            // still hide soft-deleted rows.
            using (_dataFilter.Disable<ISoftDelete>())
            {
                // 在此块内，将查询所有记录，无论是否已软删除
                var dbset = (await _curveZavRepository.GetDbSetAsync().ConfigureAwait(false));
                // Only rows already flagged IsDeleted are picked; live curve points are not
                // touched.
                var zavs = dbset.Where(x => x.IsDeleted==true).ToList();
                // In ABP the second argument of DeleteManyAsync is autoSave, so the deletion is
                // saved at once.
                await _curveZavRepository.DeleteManyAsync(zavs,true).ConfigureAwait(false);
                return true;
            }
        }
        /// <summary>
        /// 暴雨强度计算
        /// </summary>
        /// <param name="t">降雨历时5min</param>
        /// <param name="returnPeriod"></param>
        /// <param name="region"></param>
        /// <returns></returns>
        public SzRainfallIntensity SzRainfallIntensityCal(double t = 5.0,int returnPeriod= 1,SzRainfallIntensity.TypeRegion region = SzRainfallIntensity.TypeRegion.Western)
        {
            // Only the inputs are set here; this method calls no calculation on the object, so any
            // intensity value comes from SzRainfallIntensity's own members.
            var c = new SzRainfallIntensity();
            c.T = t;//降雨历时5min
            c.ReturnPeriod = returnPeriod;
            c.Region = region;
            return c;
        }
        /// <summary>
        /// 推理法推求峰值流量
        /// </summary>
        /// <param name="f"></param>
        /// <param name="h24p"></param>
        /// <param name="returnPeriod"></param>
        /// <returns></returns>
        public GdPeakDischarge GdPeakDischargeCal(double f ,double h24p ,int returnPeriod = 10)
        {
            // Inputs are set first because GdPeakDischargeCal on the object reads them; the filled
            // object is returned with its results.
            var c = new GdPeakDischarge();
            c.F = f;
            c.H24p = h24p;
            c.ReturnPeriod = returnPeriod;
            c.GdPeakDischargeCal();
            return c;
        }
        /// <summary>
        /// 推理法推求峰值流量
        /// </summary>
        /// <param name="f"></param>
        /// <param name="h24Average"></param>
        /// <param name="cv"></param>
        /// <param name="kcs"></param>
        /// <param name="returnPeriod"></param>
        /// <returns></returns>
        public GdPeakDischarge GdPeakDischargeCalByP3kp(double f=1.0, double h24Average=166.1,double cv=0.44,double kcs=3.5, int returnPeriod = 10)
        {
            var c = new GdPeakDischarge();
            c.F = f;
            c.H24Average = h24Average;
            c.Cv24h = cv;
            c.Kcs24h = kcs;
            c.ReturnPeriod = returnPeriod;
            // P3kp runs on the average 24-hour rainfall, Cv and Kcs before the peak-discharge
            // step; the defaults give area 1.0, average 166.1, Cv 0.44, Kcs 3.5 and a 10-year
            // return period.
            c.P3kp();
            c.GdPeakDischargeCal();
            return c;
        }
    }
}

/*
 * Serves CurveZav point records, each tied to a Calculation by CalculationID, through ABP's
 * CrudAppService with the permission policies below. The save paths first create or update the
 * owning Calculation through ICommonAppService.SaveCalculation and only then write points, because
 * each point takes its CalculationID from the saved calculation. Lookup methods find a calculation
 * whose SchemeName equals a station code and read its points in ascending Z order. GetZV then
 * interpolates V linearly for given Z values. Two maintenance methods act on one fixed project id:
 * one counts points per calculation and one thins dense curves, and a third removes soft-deleted
 * records.
 */
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.CurveZavs.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Data;
using Sylavex.EngineeringService.Calculations;
using Sylavex.EngineeringService.Calculations.Dtos;
using Volo.Abp.Identity;
using Sylavex.EngineeringService.Projects;

namespace Sylavex.EngineeringService.CurveZavs
{
    public class CurveZavAppService : CrudAppService<Sylavex.EngineeringService.CurveZavs.CurveZav, CurveZavDto, Guid,
        GetInputDto, CreateUpdateCurveZavDto, CreateUpdateCurveZavDto>, ICurveZavAppService
    {
        /// <summary>
        /// The custom repository serves the points, and the project and calculation repositories
        /// are only read here, apart from SaveCalculation going through the common service.
        /// </summary>
        private readonly ICurveZavRepository _repository;
        private readonly IDataFilter _dataFilter;
        private readonly ICommonAppService _commonAppService;
        private readonly IRepository<Project> _projectRepository;
        private readonly IRepository<Calculation> _calculationRepository;
        #region CRUD权限
        protected override string GetPolicyName { get; set; } = "EngineeringService.CurveZav";
        protected override string GetListPolicyName { get; set; } = "EngineeringService.CurveZav";
        protected override string CreatePolicyName { get; set; } = "EngineeringService.CurveZav.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.CurveZav.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.CurveZav.Delete";
        #endregion

        private bool flagCascadeId = true;//监控ID是否跟newguid一致
        public CurveZavAppService(IRepository<Project> projectRepository, IRepository<Calculation> calculationRepository, ICommonAppService commonAppService,ICurveZavRepository repository) : base(repository)
        {
            _repository = repository;
            _commonAppService = commonAppService;
            _projectRepository = projectRepository;
            _calculationRepository=calculationRepository;
        }

        /// <summary>
        /// Returns every point of one calculation sorted ascending by Z, or an empty list; unlike
        /// GetAsync it checks no permission policy.
        /// </summary>
        public async Task<List<CurveZavDto>> GetByCalculationID(Guid calId)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = query.Where(x => x.CalculationID == calId);
            var items = query.OrderBy(x=>x.Z).ToList();
            var dtos = ObjectMapper.Map<List<CurveZav>, List<CurveZavDto>>(items);
            return dtos;
        }
        /// <summary>
        /// Returns null when no record has the id, instead of failing as a plain repository
        /// GetAsync would.
        /// </summary>
        public async override Task<CurveZavDto> GetAsync(Guid id)
        {
            await CheckGetPolicyAsync();
            var item = await _repository.FindAsync(id).ConfigureAwait(false);
            if (item == null) return null;
            var dto = ObjectMapper.Map<CurveZav, CurveZavDto>(item);
            return dto;
        }

        public async Task<CurveZavDto> SaveModelDtoAsync(CurveZavDto input, bool flagSaveas = false)
        {
            // Save-as and records with an empty Id need the create policy; editing an existing
            // record needs only the update policy.
            await (flagSaveas || input.Id == Guid.Empty ? CheckCreatePolicyAsync() : CheckUpdatePolicyAsync());
            Calculation calculation = await _calculationRepository.FirstOrDefaultAsync(x => x.Id == input.CalculationID).ConfigureAwait(false);
            // When the calculation id matches nothing, an empty CalculationDto is sent on, so its
            // Id stays Guid.Empty.
            CalculationDto cal = new CalculationDto();
            if (calculation != null)    cal = ObjectMapper.Map<Calculation, CalculationDto>(calculation);
            // For save-as on an existing calculation, the scheme name gets a suffix and the Id is
            // cleared, so SaveCalculation receives a dto with no existing id.
            if (flagSaveas && cal.Id != Guid.Empty)
            {
                cal.SchemeName = cal.SchemeName + "-副本";
                cal.Id = Guid.Empty;
            }
            // Label and type are overwritten on every save, whatever the stored calculation held.
            cal.CalculationLabel = "水位库容关系";
            cal.CalculationType = "CurveZav";
            cal = await _commonAppService.SaveCalculation(cal).ConfigureAwait(false);
            // The point is attached to whatever id SaveCalculation returned, which may differ from
            // the id sent in after a save-as.
            input.CalculationID = cal.Id;
            if (flagSaveas|| input.Id == Guid.Empty)
            {
                // Clearing the Id keeps the old id out of the mapped entity, so a save-as leaves
                // the source record untouched; the id assigned on insert is written back into the
                // returned dto.
                input.Id = Guid.Empty;
                Sylavex.EngineeringService.CurveZavs.CurveZav item = ObjectMapper.Map<CurveZavDto, Sylavex.EngineeringService.CurveZavs.CurveZav>(input);
                Sylavex.EngineeringService.CurveZavs.CurveZav saveitem = await _repository.InsertAsync(item, false).ConfigureAwait(false);
                input.Id = saveitem.Id;
            }
            else
            {
                // Repository GetAsync throws when the id does not exist, so an update of a missing
                // record fails instead of inserting.
                Sylavex.EngineeringService.CurveZavs.CurveZav item = await _repository.GetAsync(input.Id).ConfigureAwait(false);
                ObjectMapper.Map<CurveZavDto, Sylavex.EngineeringService.CurveZavs.CurveZav>(input, item);
                await _repository.UpdateAsync(item, false).ConfigureAwait(false);
            }
            return input;
        }
        /// <summary>
        /// Synchronises the stored points of one calculation with the given list: matched ids are
        /// updated, empty ids inserted, and stored points absent from the list deleted; returns the
        /// calculation's points after saving.
        /// </summary>
        public async Task<PagedResultDto<CurveZavDto>> SaveModelListDtoAsync(List<CurveZavDto> input, Guid calculationID)
        {
            Calculation calculation = await _calculationRepository.FirstOrDefaultAsync(x => x.Id == calculationID).ConfigureAwait(false);
            // The create policy is required when the calculation does not exist yet, otherwise the
            // update policy.
            await (calculation == null ? CheckCreatePolicyAsync() : CheckUpdatePolicyAsync());
            CalculationDto cal = new CalculationDto();
            if (calculation != null) cal = ObjectMapper.Map<Calculation, CalculationDto>(calculation);
            cal.CalculationLabel = "水位库容关系";
            cal.CalculationType = "CurveZav";
            cal = await _commonAppService.SaveCalculation(cal).ConfigureAwait(false);
            calculationID = cal.Id;
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);

            List<CurveZav> addItems = new List<CurveZav>();
            List<CurveZav> updateItems = new List<CurveZav>();
            List<CurveZav> delItems = new List<CurveZav>();
            // An empty list changes no points and only returns the current ones.
            if (input.Count > 0)
            {
                // Starts with every stored point as a delete candidate; each matched point is
                // taken out. Example: stored A, B, C and input A (edited) plus a new D gives
                // update A, insert D, delete B and C.
                delItems = query.Where(x => x.CalculationID == calculationID).ToList();
                foreach (var dto in input)
                {
                    CurveZav item = null;
                    dto.CalculationID = calculationID;
                    // Only an empty Id leads to insert; a non-empty Id that is not found makes
                    // GetAsync throw and stops the whole save. A point found under another
                    // calculation is moved here, since its CalculationID was just overwritten.
                    if (dto.Id != Guid.Empty)
                        item = await _repository.GetAsync(dto.Id).ConfigureAwait(false);

                    if (item != null)
                    {
                        ObjectMapper.Map<CurveZavDto, CurveZav>(dto, item);
                        updateItems.Add(item);
                        delItems.Remove(item);
                    }
                    else
                    {
                        var ele = ObjectMapper.Map<CurveZavDto, CurveZav>(dto);
                        addItems.Add(ele);
                    }
                }
                // Deletes run before inserts and updates, each saved immediately.
                if (delItems.Count() > 0) await _repository.DeleteManyAsync(delItems, true).ConfigureAwait(false);
                if (addItems.Count() > 0) await _repository.InsertManyAsync(addItems, true).ConfigureAwait(false);
                if (updateItems.Count() > 0) await _repository.UpdateManyAsync(updateItems, true).ConfigureAwait(false);
            }
            // The queryable is executed again here, so the result reflects the writes above;
            // unlike GetByCalculationID it is not sorted by Z.
            var items = query.Where(x => x.CalculationID == calculationID).ToList();
            List<CurveZavDto> itemDtos = ObjectMapper.Map<List<CurveZav>, List<CurveZavDto>>(items);
            // The total count is just the list size; nothing is paged.
            var result = new PagedResultDto<CurveZavDto>(itemDtos.Count(), itemDtos);
            return result;
        }

        /// <summary>
        /// Replaces all points of the calculation named by the first item; the remaining items'
        /// CalculationID values are not checked.
        /// </summary>
        public async Task<PagedResultDto<CurveZavDto>> PostCurveZavList(List<CreateUpdateCurveZavDto> input)
        {
            await CheckCreatePolicyAsync();
            List<CurveZav> items = ObjectMapper.Map<List<CreateUpdateCurveZavDto>, List<CurveZav>>(input);
            if (items.Count() > 0)
            {
                // A null CalculationID on the first item makes .Value throw before anything is
                // deleted.
                Guid calId = items[0].CalculationID.Value;
                var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
                List<CurveZav> delItem = query.Where(x => x.CalculationID == calId).ToList();
                // Deletes and inserts are not saved at once and are flushed together with the unit
                // of work.
                if (delItem.Count() > 0) await _repository.DeleteManyAsync(delItem, false).ConfigureAwait(false);
            }
            // Runs for an empty list as well, inserting nothing.
            await _repository.InsertManyAsync(items, false).ConfigureAwait(false);
            List<CurveZavDto> itemDtos = ObjectMapper.Map<List<CurveZav>, List<CurveZavDto>>(items);
            var result = new PagedResultDto<CurveZavDto>(itemDtos.Count(), itemDtos);
            return result;
        }

        /// <summary>
        /// Uses the first calculation whose SchemeName equals stcd; with no such calculation or no
        /// points, the result is an empty list.
        /// </summary>
        public async Task<List<CurveZavDto>> GetCurveZavByStcd(string stcd)
        {
            List<CurveZavDto> dtoList = new List<CurveZavDto>();
            var zvquery = await _repository.GetQueryableAsync().ConfigureAwait(false);
            var calquery = await _calculationRepository.GetQueryableAsync().ConfigureAwait(false);
            var cal = calquery.Where(x => x.SchemeName == stcd).FirstOrDefault();
            if (cal != null)
            {
                var zvpoints = zvquery.Where(x => x.CalculationID == cal.Id).OrderBy(x => x.Z);
                if (zvpoints.Any())
                {
                    dtoList = ObjectMapper.Map<List<CurveZav>, List<CurveZavDto>>(zvpoints.ToList());
                }
            }
            return dtoList;
        }
        /// <summary>
        /// Processes the dtos one at a time and fills them in place, so the returned list is the
        /// input list.
        /// </summary>
        public async Task<List<SkZvDto>> InterSkZvList(List<SkZvDto> input)
        {
            foreach(var dto in input)
            {
                await InterSkZv(dto).ConfigureAwait(false);
            }
            return input;
        }
        /// <summary>
        /// Fills each rsCap field with the V interpolated at the matching rsLevel field; with no
        /// matching calculation or no points, the dto comes back unchanged.
        /// </summary>
        public async Task<SkZvDto> InterSkZv(SkZvDto dto)
        {
            var zvquery = await _repository.GetQueryableAsync().ConfigureAwait(false);
            var calquery = await _calculationRepository.GetQueryableAsync().ConfigureAwait(false);
            var cal = calquery.Where(x => x.SchemeName == dto.stcd).FirstOrDefault();
            if (cal != null)
            {
                var zvpoints = zvquery.Where(x => x.CalculationID == cal.Id).OrderBy(x => x.Z);
                if (zvpoints.Any())
                {
                    dto.rsCapStart = GetZV(dto.rsLevelStart,zvpoints);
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
        /// Takes the nearest point at or below z and the nearest at or above, then interpolates
        /// linearly, e.g. points (Z 100, V 10) and (Z 102, V 30) at z = 101 give 10 + 1 × 20 / 2 =
        /// 20. A z outside the stored range yields 0. The result is rounded to three decimals. Each
        /// call runs two queries.
        /// </summary>
        private double GetZV(double z,IQueryable<CurveZav> zavs)
        {
            double v=0;
            var minzav = zavs.Where(x => x.Z <= z).OrderByDescending(x => x.Z).FirstOrDefault();
            var maxzav = zavs.Where(x=>x.Z>=z).OrderBy(x=>x.Z).FirstOrDefault();
            if(minzav!=null && maxzav != null)
            {
                // On an exact match both neighbours share that Z, so the formula would divide by
                // zero; the stored V is used instead.
                if (z == minzav.Z) v = minzav.V;
                else  v = minzav.V + (z - minzav.Z) *(maxzav.V-minzav.V)/(maxzav.Z-minzav.Z);
            }
            return Math.Round(v,3);
        }
        /// <summary>
        /// For one fixed project, writes each calculation's point count as a string into
        /// CalculationNumber on the loaded entities before mapping; runs one count query per
        /// calculation.
        /// </summary>
        public async Task<PagedResultDto<CalculationDto>> GetZavNums()
        {
            Guid pid = new Guid("3a0e9c40-0f2b-8fbe-531f-95f7bb15cd11");
            var calList = (await _calculationRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.ProjectID == pid).ToList();
            foreach (var cal in calList)
            {
                cal.CalculationNumber = ((await _repository.GetQueryableAsync().ConfigureAwait(false)).Where(x=>x.CalculationID==cal.Id).Count()).ToString();
            }
            var itemDtos = ObjectMapper.Map<List<Calculation>,List<CalculationDto>>(calList);
            return new PagedResultDto<CalculationDto>(itemDtos.Count(), itemDtos);
        }
        /// <summary>
        /// Thins dense curves in one fixed project: a curve with more than 10 points per unit of Z
        /// keeps its end points and integer-Z points and loses the rest. Returns false only when
        /// the project is missing.
        /// </summary>
        public async Task<bool> DeleteStreamlineZav()
        {
            await CheckDeletePolicyAsync();
            Guid id = new Guid("3a0e9c40-0f2b-8fbe-531f-95f7bb15cd11");

            var projQuery = await _projectRepository.GetQueryableAsync().ConfigureAwait(false);
            Project project = projQuery.Where(x => x.Id == id).FirstOrDefault();
            if (project == null) return false;

            var calList = (await _calculationRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.ProjectID == project.Id).ToList();
            int sum = 0;
            foreach (var cal in calList)
            {
                var zavs = (await _repository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.CalculationID == cal.Id).OrderBy(x=>x.Z).ToList();
                if (zavs.Count() > 0)
                {
                    int zavsum = zavs.Count();
                    var zmax = zavs.Max(x => x.Z);
                    var zmin = zavs.Min(x => x.Z);
                    List<CurveZav> newZavs = new List<CurveZav>();
                    // The zmax != zmin test guards the division. Example: 21 points from 100 to
                    // 102 in steps of 0.1 give 21 / 2 = 10.5 > 10, so the curve is thinned.
                    if (zmax != zmin && (zavsum / (zmax - zmin) > 10))
                    {
                        foreach (var zav in zavs)
                        {
                            if (zav.Z == zmax || zav.Z == zmin)
                                newZavs.Add(zav);
                            else
                            {
                                if (zav.Z == (int)zav.Z) newZavs.Add(zav);
                            }
                        }
                        // Deletes only if at least one point per unit of the Z span is kept; in
                        // the example 100, 101 and 102 are kept (3 ≥ 2), and the other 18 go.
                        if (newZavs.Count() >= zmax - zmin)
                        {
                            sum++;
                            foreach(var zav in newZavs)
                            {
                                // Taking the kept points out turns zavs into the delete list.
                                zavs.Remove(zav);
                            }
                            await _repository.DeleteManyAsync(zavs, false).ConfigureAwait(false);                            
                        }
                    }
                }

            }
            return true;
        }
        /// <summary>
        /// Disables the ISoftDelete filter so that records already flagged IsDeleted can be loaded,
        /// then passes them to DeleteManyAsync with immediate save; the filter comes back when the
        /// using block ends.
        /// </summary>
        public async Task<bool>DeleteHardZav()
        {
            await CheckDeletePolicyAsync();
            using (DataFilter.Disable<ISoftDelete>())
            {
                var query =( await _repository.GetDbSetAsync().ConfigureAwait(false)).Where(x=>x.IsDeleted==true);
                var zavs = query.ToList();
                await _repository.DeleteManyAsync(zavs, true).ConfigureAwait(false);
                return true;
            }
        }
    }
}

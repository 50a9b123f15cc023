/*
 * Loads, computes and saves Xaj model schemes. A stored scheme points to separate row sets for
 * parameters, watershed, station weights, rainfall and evaporation, one calculation ID per set.
 * GetAsync loads those sets, builds the P and EM matrices (time by station) and the weight arrays
 * (subwatershed by station), then runs the computation and returns the discharge series as graph
 * points. InitAsync builds the same inputs from text files under a relative "data" folder and
 * writes Q back to a file. SaveModelDtoAsync writes each child set, then inserts or updates the
 * scheme. Every computing path runs in this order: Watershed.Calculate, one XajState per GetnW,
 * then the model's Calculate, after which Q is read.
 */
using Microsoft.AspNetCore.Mvc;
using MathNet.Numerics.LinearAlgebra;
using Sylavex.CommonService;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.StormDesignFloods;
using Sylavex.EngineeringService.XajModels.Dtos;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.EngineeringService.XajModels
{
    /// <summary>
    /// CrudAppService supplies the standard list, create, update and delete endpoints. GetAsync is
    /// overridden so that reading a scheme also recomputes it from its linked row sets.
    /// </summary>
    public class XajModelAppService : CrudAppService<XajModel, XajModelDto, Guid, GetInputDto, CreateUpdateXajModelDto, CreateUpdateXajModelDto>, IXajModelAppService
    {
        /// <summary>
        /// Kept as the typed repository as well as passed to the base, so the custom methods can
        /// query schemes by CalculationID.
        /// </summary>
        private readonly IXajModelRepository _repository;
        /// <summary>
        /// Each child table tags its rows with a CalculationID. The scheme holds one such ID per
        /// table (CalculationXajParameterID, CalculationXajRainfallID and so on), and that ID
        /// selects the set it uses.
        /// </summary>
        private readonly IRepository<XajParameter> _xajParameterRepository;
        private readonly IRepository<XajRainfall> _xajRainfallRepository;
        private readonly IRepository<XajEvaporate> _xajEvaporateRepository;
        private readonly IRepository<XajWatershed> _xajWatershedRepository;
        private readonly IRepository<XajBasinPAndE> _xajBasinPAndERepository;
        /// <summary>
        /// Saves calculation records, which give each row set its ID, and loads the scheme's own
        /// Calculation for the returned DTO.
        /// </summary>
        private readonly ICommonAppService _commonAppService;
        /// <summary>
        /// Used only by DeleteR, to switch off the soft-delete filter while it removes rainfall
        /// rows.
        /// </summary>
        private readonly IDataFilter _dataFilter;

        /// <summary>
        /// Get and GetList share one permission name, and create, update and delete each have their
        /// own. The Check*PolicyAsync calls in this class read these names.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "EngineeringService.XajModel";
        protected override string GetListPolicyName { get; set; } = "EngineeringService.XajModel";
        protected override string CreatePolicyName { get; set; } = "EngineeringService.XajModel.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.XajModel.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.XajModel.Delete";
        public XajModelAppService(IRepository<XajParameter> xajParameterRepository,
            IRepository<XajRainfall> xajRainfallRepository,
            IRepository<XajEvaporate> xajEvaporateRepository,
            IRepository<XajWatershed> xajWatershedRepository,
            IRepository<XajBasinPAndE> xajBasinPAndERepository,
            ICommonAppService commonAppService,
            IDataFilter dataFilter, IXajModelRepository repository) : base(repository)
        {
            _repository = repository;
            _commonAppService = commonAppService;
            _xajParameterRepository = xajParameterRepository;
            _xajRainfallRepository = xajRainfallRepository;
            _xajEvaporateRepository = xajEvaporateRepository;
            _xajWatershedRepository = xajWatershedRepository;
            _xajBasinPAndERepository = xajBasinPAndERepository;
            _dataFilter = dataFilter;
        }

        /// <summary>
        /// 根据计算任务ID查询方案
        /// </summary>
        /// <param name="calId">计算任务ID</param>
        /// <returns></returns>
        public async Task<XajModelDto> GetByCalculationID(Guid calId)
        {
            // Takes the first scheme bound to the calculation. If several match, no ordering
            // decides which one is returned.
            var item = (await _repository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.CalculationID == calId).FirstOrDefault();
            if (item == null) { return null; }
            else
            {
                // Goes through the overridden GetAsync, so the result is recomputed and not just
                // the stored columns. The Get permission is checked there.
                return await GetAsync(item.Id).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// 获得方案的计算数据（加载参数、流域、雨量、蒸发数据后重新计算）
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override async Task<XajModelDto> GetAsync(Guid id)
        {
            // Permission is checked before the lookup. An unknown id yields null rather than an
            // exception, and CalCById turns that null into EntityNotFoundException.
            await CheckGetPolicyAsync().ConfigureAwait(false);
            var item = await _repository.FindAsync(id).ConfigureAwait(false);
            if (item == null) { return null; }

            //参数
            var parameterList = await _xajParameterRepository.GetListAsync(x => x.CalculationID == item.CalculationXajParameterID).ConfigureAwait(false);
            // Only the first parameter row of the set is used. An empty set leaves Parameter null.
            item.Parameter = parameterList.FirstOrDefault();

            //流域及子流域
            var watershedQuery = await _xajWatershedRepository.GetQueryableAsync().ConfigureAwait(false);
            // The top-level watershed is the row with no Pid, and sub-watersheds point to it
            // through Pid. If no top-level row exists, nothing can be computed and the scheme is
            // returned as stored.
            item.Watershed = watershedQuery.Where(x => x.CalculationID == item.CalculationXajWatershedID && x.Pid == null).FirstOrDefault();
            if (item.Watershed == null)
            {
                // This path skips every computation step. The DTO is the entity as stored, with
                // its Calculation record attached.
                var stored = ObjectMapper.Map<XajModel, XajModelDto>(item);
                stored.Calculation = await _commonAppService.GetCalculation(item.CalculationID).ConfigureAwait(false);
                return stored;
            }
            // Sorted by Name in the store's text order, not numeric order, so "Sub10" precedes
            // "Sub2". This order fixes the row index i of the area and weight arrays built below.
            item.Watershed.SubWatershedList = watershedQuery.Where(x => x.CalculationID == item.CalculationXajWatershedID && x.Pid == item.Watershed.Id).OrderBy(x => x.Name).ToList();

            //BasinP、BasinE
            var bpeQuery = (await _xajBasinPAndERepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.CalculationID == item.CalculationXajBasinPAndEID);
            // Grouped by BasinName, so each inner list holds one subwatershed's weights across
            // stations. InitAsync instead builds one inner list per station.
            var basinPGroups = bpeQuery.Where(x => x.FlagRainfall).GroupBy(x => x.BasinName);
            item.BasinPLists = new List<List<XajBasinPAndE>>();
            foreach (var group in basinPGroups)
            {
                item.BasinPLists.Add(group.ToList());
            }
            var basinEmGroups = bpeQuery.Where(x => !x.FlagRainfall).GroupBy(x => x.BasinName);
            item.BasinEmLists = new List<List<XajBasinPAndE>>();
            foreach (var group in basinEmGroups)
            {
                item.BasinEmLists.Add(group.ToList());
            }

            //雨量
            var rainfalls = await _xajRainfallRepository.GetListAsync(x => x.CalculationID == item.CalculationXajRainfallID).ConfigureAwait(false);
            // The second OrderBy becomes the primary key, so rows are in Dt order with ties broken
            // by code. GroupBy keeps groups in order of first appearance, so stations that share
            // the earliest Dt come out sorted by code. That group order is the station column
            // order j used for P and for the weight lookups.
            var rainfallGroups = rainfalls.OrderBy(x => x.WaterObjectCode).OrderBy(x => x.Dt).GroupBy(x => x.WaterObjectCode);
            item.RainfallLists = new List<List<XajRainfall>>();
            foreach (var group in rainfallGroups)
            {
                // Each station is re-sorted by time, so entry i is that station's i-th step.
                item.RainfallLists.Add(group.OrderBy(x => x.Dt).ToList());
            }

            //蒸发
            var evaporates = await _xajEvaporateRepository.GetListAsync(x => x.CalculationID == item.CalculationXajEvaporateID).ConfigureAwait(false);
            var evaporateGroups = evaporates.OrderBy(x => x.WaterObjectCode).OrderBy(x => x.Dt).GroupBy(x => x.WaterObjectCode);
            item.EvaporateLists = new List<List<XajEvaporate>>();
            foreach (var group in evaporateGroups)
            {
                item.EvaporateLists.Add(group.OrderBy(x => x.Dt).ToList());
            }

            // The step count comes from the first station alone. Every other station needs at
            // least that many rows, or RainfallLists[j][i] throws ArgumentOutOfRangeException. No
            // rainfall gives a 0×0 matrix.
            int nz = item.RainfallLists.Count > 0 ? item.RainfallLists[0].Count : 0;
            int nP = item.RainfallLists.Count;
            // P[i, j] is station j's rainfall at step i. For example, two stations with three
            // records each give a 3×2 matrix whose column 1 is the second group's values in time
            // order.
            item.P = new double[nz, nP];
            for (int i = 0; i < nz; i++)
            {
                for (int j = 0; j < nP; j++)
                {
                    item.P[i, j] = item.RainfallLists[j][i].P;
                }
            }

            // Built the same way as P, with the same rule: every evaporation station needs at
            // least as many rows as the first one.
            int nzE = item.EvaporateLists.Count > 0 ? item.EvaporateLists[0].Count : 0;
            int nE = item.EvaporateLists.Count;
            // EM[i, k] is evaporation station k's value at step i.
            item.EM = new double[nzE, nE];
            for (int i = 0; i < nzE; i++)
            {
                for (int j = 0; j < nE; j++)
                {
                    item.EM[i, j] = item.EvaporateLists[j][i].EM;
                }
            }

            //子流域面积及站点权重
            var rateQuery = (await _xajBasinPAndERepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.CalculationID == item.CalculationXajBasinPAndEID);
            int nSub = item.Watershed.SubWatershedList.Count;
            nP = item.RainfallLists.Count;
            nE = item.EvaporateLists.Count;
            item.Watershed.AreaSubWatershedArr = new double[item.Watershed.SubWatershedList.Count];
            // RateRainfallStationArr[i, j] is station j's weight for subwatershed i, and the
            // evaporation array follows the same layout. A pair with no stored row gets weight 0,
            // so that station adds nothing to that subwatershed.
            item.Watershed.RateRainfallStationArr = new double[nSub, nP];
            item.Watershed.RateEvaporationStationArr = new double[nSub, nE];
            for (int i = 0; i < nSub; i++)
            {
                var sub = item.Watershed.SubWatershedList[i];
                item.Watershed.AreaSubWatershedArr[i] = sub.Area;
                for (int j = 0; j < nP; j++)
                {
                    // A station is identified by the code of its first record. Each pair costs one
                    // query: three subwatersheds with two rain stations and one evaporation
                    // station make nine lookups. Duplicate rows for a pair resolve to whichever
                    // the store returns first.
                    var bpe = rateQuery.FirstOrDefault(x => x.BasinName == sub.Name && x.FlagRainfall && x.PeWaterObjectCode == item.RainfallLists[j][0].WaterObjectCode);
                    item.Watershed.RateRainfallStationArr[i, j] = bpe == null ? 0d : bpe.Rate;
                }
                for (int k = 0; k < nE; k++)
                {
                    var bpe = rateQuery.FirstOrDefault(x => x.BasinName == sub.Name && !x.FlagRainfall && x.PeWaterObjectCode == item.EvaporateLists[k][0].WaterObjectCode);
                    item.Watershed.RateEvaporationStationArr[i, k] = bpe == null ? 0d : bpe.Rate;
                }
            }

            // Called with the number of rainfall steps and both matrices. It must come before the
            // state loop, which reads GetnW afterwards.
            item.Watershed.Calculate(item.P.GetLength(0), item.P, item.EM);
            item.States = new List<XajState>();
            // One state per GetnW count, each given only the scheme's Dt. InitAsync reads Dt from
            // a file instead.
            for (int nw = 0; nw < item.Watershed.GetnW(); nw++)
            {
                XajState state = new XajState();
                state.Dt = item.Dt;
                item.States.Add(state);
            }
            // Uses the parameter, the watershed results and the states. Q is read right after this
            // call.
            item.Calculate();
            item.SfrgList = new List<StormFloodRountingGraph>();
            // Each Q value becomes a point at time Dt·i. With Dt = 24, Q[0], Q[1] and Q[2] are
            // plotted at 0, 24 and 48.
            for (int i = 0; i < item.Q.GetLength(0); i++)
            {
                var sfrg = new StormFloodRountingGraph()
                {
                    TimeDouble = item.Dt * i,
                    InflowCal = item.Q[i]
                };
                item.SfrgList.Add(sfrg);
            }
            var dto = ObjectMapper.Map<XajModel, XajModelDto>(item);
            // The Calculation record is attached after mapping, because it comes from the common
            // service and not from the entity.
            dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID).ConfigureAwait(false);
            // The grouped row lists and the watershed are removed from the returned DTO.
            // Everything else the mapping carries stays.
            dto.BasinEmLists = null;
            dto.EvaporateLists = null;
            dto.RainfallLists = null;
            dto.BasinPLists = null;
            dto.Watershed = null;
            return dto;
        }
        /// <summary>
        /// No permission check and no database access here. The result depends only on what the
        /// incoming DTO carries once it is mapped to an entity, and the DTO is converted implicitly
        /// to ActionResult.
        /// </summary>
        public ActionResult<XajModelDto> Cal(XajModelDto dto)
        {

            XajModel model = ObjectMapper.Map<XajModelDto, XajModel>(dto);
            model.Calculate();
            dto = ObjectMapper.Map<XajModel, XajModelDto>(model);
            return dto;
        }
        /// <summary>
        /// 根据ID进行计算
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<XajModelDto> CalById(Guid id)
        {
            // This reads through the override above, which loads the parameters, rainfall,
            // evaporation and weights that the computation needs.
            var dto = await GetAsync(id).ConfigureAwait(false);
            // GetAsync and GetByCalculationID return null for a missing scheme, but this method
            // throws instead.
            if (dto == null) throw new EntityNotFoundException(typeof(XajModel), id);
            // Maps the already computed DTO back to an entity and runs the model's Calculate on it
            // again, without calling Watershed.Calculate first.
            var model = ObjectMapper.Map<XajModelDto, XajModel>(dto);
            model.Calculate();
            dto = ObjectMapper.Map<XajModel, XajModelDto>(model);
            return dto;
        }
        /// <summary>
        /// 新安江初始化
        /// </summary>
        /// <returns></returns>
        public async Task<XajModelDto> InitAsync()
        {
            //默认参数查询条件
            var parameterQuery = await _xajParameterRepository.GetQueryableAsync().ConfigureAwait(false);

            //初始化新安江模型
            XajModel item = new XajModel();

            // Each input comes from a file only when its set ID is null or Guid.Empty. Only the
            // parameter input has a database fallback; for the other inputs, a set ID leaves them
            // unset in this method.
            if (item.CalculationXajParameterID == null || item.CalculationXajParameterID == Guid.Empty)
            {
                item.Parameter = new XajParameter();
                // The values are read into a fresh, unsaved parameter object.
                ParameterReadFromFile(item.Parameter);
            }
            else
            {
                //提取XAJ参数否则使用项目的数据
                item.Parameter = parameterQuery.Where(x => x.CalculationID == item.CalculationXajParameterID).FirstOrDefault();
            }

            if (item.CalculationXajRainfallID == null || item.CalculationXajRainfallID == Guid.Empty)
            {
                // Read from data/P.txt as a time-by-station matrix.
                item.P = IOReadFromFileP();

                item.RainfallLists = new List<List<XajRainfall>>();
                // Outer loop runs over stations (columns) and inner over steps. Station i gets
                // code "P"+i and step j gets Dt = j·24, so the second station's third value
                // becomes code "P1" with Dt 48.
                for (int i = 0; i < item.P.GetLength(1); i++)
                {
                    var rainfallList = new List<XajRainfall>();
                    for (int j = 0; j < item.P.GetLength(0); j++)
                    {
                        var rainfall = new XajRainfall()
                        {
                            P = item.P[j, i],
                            WaterObjectCode = "P" + i.ToString(),
                            Dt = j * 24
                        };
                        rainfallList.Add(rainfall);
                    }

                    item.RainfallLists.Add(rainfallList);
                }
            }

            if (item.CalculationXajEvaporateID == null || item.CalculationXajEvaporateID == Guid.Empty)
            {
                // Read from data/EM.txt. The rows built below follow the P pattern, with codes
                // "EM"+i and steps 24 apart.
                item.EM = IOReadFromFileE();
                item.EvaporateLists = new List<List<XajEvaporate>>();
                for (int i = 0; i < item.EM.GetLength(1); i++)
                {
                    var emList = new List<XajEvaporate>();
                    for (int j = 0; j < item.EM.GetLength(0); j++)
                    {
                        var evaporate = new XajEvaporate()
                        {
                            EM = item.EM[j, i],
                            WaterObjectCode = "EM" + i.ToString(),
                            Dt = j * 24
                        };
                        emList.Add(evaporate);
                    }

                    item.EvaporateLists.Add(emList);
                }
            }
            if (item.CalculationXajWatershedID == null || item.CalculationXajWatershedID == Guid.Empty)
            {
                item.Watershed = new XajWatershed();
                // Fills the name, area, counts, subwatershed areas, weight arrays and station
                // names from data/watershed.txt.
                WatershedReadFromFile(item.Watershed);
                item.Watershed.SubWatershedList = new List<XajWatershed>();
                // One subwatershed per area value, named "Sub"+i in file order. These names are
                // what the BasinName values below refer to.
                for (int i = 0; i < item.Watershed.AreaSubWatershedArr.GetLength(0); i++)
                {
                    var subwatershed = new XajWatershed()
                    {
                        Area = item.Watershed.AreaSubWatershedArr[i],
                        Name = "Sub" + i.ToString(),
                    };
                    item.Watershed.SubWatershedList.Add(subwatershed);
                }
                item.BasinPLists = new List<List<XajBasinPAndE>>();

                // Outer loop runs over stations and inner over subwatersheds. Row j, column i of
                // the weight array becomes a row linking "Sub"+j to rain station "P"+i, matching
                // the codes given to the rainfall lists above.
                for (int i = 0; i < item.Watershed.RateRainfallStationArr.GetLength(1); i++)
                {
                    //BasinP
                    var bpeList = new List<XajBasinPAndE>();
                    for (int j = 0; j < item.Watershed.RateRainfallStationArr.GetLength(0); j++)
                    {
                        var bpe = new XajBasinPAndE()
                        {
                            BasinName = "Sub" + j.ToString(),
                            RsWaterObjectCode = item.Watershed.WaterObjectCode,
                            PeWaterObjectCode = "P" + i.ToString(),
                            FlagRainfall = true,
                            Rate = item.Watershed.RateRainfallStationArr[j, i]
                        };
                        bpeList.Add(bpe);
                    }
                    item.BasinPLists.Add(bpeList);
                }

                item.BasinEmLists = new List<List<XajBasinPAndE>>();

                // Same layout for evaporation weights, linking "Sub"+j to station "EM"+i.
                for (int i = 0; i < item.Watershed.RateEvaporationStationArr.GetLength(1); i++)
                {
                    //BasinE
                    var bpeList = new List<XajBasinPAndE>();
                    for (int j = 0; j < item.Watershed.RateEvaporationStationArr.GetLength(0); j++)
                    {
                        var bpe = new XajBasinPAndE()
                        {
                            BasinName = "Sub" + j.ToString(),
                            RsWaterObjectCode = item.Watershed.WaterObjectCode,
                            PeWaterObjectCode = "EM" + i.ToString(),
                            FlagRainfall = false,
                            Rate = item.Watershed.RateEvaporationStationArr[j, i]
                        };
                        bpeList.Add(bpe);
                    }
                    item.BasinEmLists.Add(bpeList);
                }
            }



            // Here the weight and area arrays come straight from the watershed file. The row lists
            // built above do not feed the computation.
            item.Watershed.Calculate(item.P.GetLength(0), item.P, item.EM);
            item.States = new List<XajState>();
            // Every state re-reads data/time.txt, so the file is opened once per GetnW. item.Dt
            // ends as the value from the last read.
            for (int nw = 0; nw < item.Watershed.GetnW(); nw++)
            {
                XajState state = new XajState();
                StateReadFromFile(state);
                item.Dt = state.Dt;
                item.States.Add(state);
            }
            item.Calculate();
            // Overwrites data/Q.txt before the graph points are built.
            IOWriteToFile(item.Q);
            item.SfrgList = new List<StormFloodRountingGraph>();
            for (int i = 0; i < item.Q.GetLength(0); i++)
            {
                var sfrg = new StormFloodRountingGraph()
                {
                    TimeDouble = item.Dt * i,
                    InflowCal = item.Q[i]
                };
                item.SfrgList.Add(sfrg);
            }
            // Unlike GetAsync, no Calculation record is attached, since this model was never
            // saved.
            var dto = ObjectMapper.Map<XajModel, XajModelDto>(item);
            dto.BasinEmLists = null;
            dto.BasinPLists = null;
            dto.EvaporateLists = null;
            dto.RainfallLists = null;
            dto.Watershed = null;
            return dto;
        }

        /// <summary>
        /// 保存模型方案
        /// <para>saveas：另存为；重用CalID，动态表Guid.empty</para>
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<XajModelDto> SaveModelDtoAsync(XajModelDto input, bool flagSaveas = false)
        {
            // Saving as a copy or saving a scheme with no Id needs the create permission. Any
            // other save needs update.
            await (flagSaveas || input.Id == Guid.Empty ? CheckCreatePolicyAsync() : CheckUpdatePolicyAsync()).ConfigureAwait(false);
            // Ensures the scheme always gets a calculation record, even when the caller sent none.
            input.Calculation ??= new CalculationDto();
            //处理calculation
            if (flagSaveas && input.CalculationID != null)
            {
                input.Calculation.SchemeName += "-副本";
                input.Calculation.Id = Guid.Empty;
            }
            // Label and type are overwritten on every save, whatever the caller sent.
            input.Calculation.CalculationLabel = "新安江模型";
            input.Calculation.CalculationType = nameof(XajModel);
            input.Calculation = await _commonAppService.SaveCalculation(input.Calculation).ConfigureAwait(false);
            // From here on the scheme's CalculationID is the record returned by SaveCalculation.
            input.CalculationID = input.Calculation.Id;
            //处理Parameter
            if (input.Parameter != null && input.Parameter.CalculationID != null && input.Parameter.CalculationID != Guid.Empty)
            {
                // A copy, or a scheme with no parameter set yet, gets a new XajParameter
                // calculation record. The row Id is cleared so a new row is inserted and the
                // original row is left untouched.
                if (flagSaveas || input.CalculationXajParameterID == null || input.CalculationXajParameterID == Guid.Empty)
                {
                    var caldto = new CalculationDto();
                    caldto.CalculationLabel = "";
                    caldto.CalculationType = nameof(XajParameter);
                    var calitem = await _commonAppService.SaveCalculation(caldto).ConfigureAwait(false);
                    input.CalculationXajParameterID = calitem.Id;
                    input.Parameter.Id = Guid.Empty;
                }
                input.Parameter.CalculationID = input.CalculationXajParameterID;
                // An empty Id inserts a new row. Otherwise GetAsync loads the existing row,
                // throwing if it is missing, and the DTO is mapped onto it.
                if (input.Parameter.Id == Guid.Empty)
                {
                    input.Parameter.Id = (await _xajParameterRepository.InsertAsync(ObjectMapper.Map<XajParameterDto, XajParameter>(input.Parameter)).ConfigureAwait(false)).Id;
                }
                else
                {
                    var parameter = await _xajParameterRepository.GetAsync(x => x.Id == input.Parameter.Id).ConfigureAwait(false);
                    await _xajParameterRepository.UpdateAsync(ObjectMapper.Map(input.Parameter, parameter)).ConfigureAwait(false);
                }
            }
            //处理Rainfall
            if (input.RainfallLists != null && input.RainfallLists.Count > 0 && input.RainfallLists[0][0].CalculationID != null && input.RainfallLists[0][0].CalculationID != Guid.Empty)
            {
                // A copy or a first save gets a new set ID, and the old set is left untouched.
                // Otherwise the old set is replaced further down.
                if (flagSaveas || input.CalculationXajRainfallID == null || input.CalculationXajRainfallID == Guid.Empty)
                {
                    var caldto = new CalculationDto();
                    caldto.CalculationLabel = "";
                    caldto.CalculationType = nameof(XajRainfall);
                    var calitem = await _commonAppService.SaveCalculation(caldto).ConfigureAwait(false);
                    input.CalculationXajRainfallID = calitem.Id;
                }
                else
                {
                    // All rows of the existing set are deleted before the new ones are inserted,
                    // so stations or steps missing from the DTO disappear from the set.
                    await _xajRainfallRepository.DeleteManyAsync(await _xajRainfallRepository.GetListAsync(x => x.CalculationID == input.CalculationXajRainfallID).ConfigureAwait(false)).ConfigureAwait(false);
                }
                List<XajRainfallDto> rList = new List<XajRainfallDto>();
                foreach (var list in input.RainfallLists)
                {
                    foreach (var ele in list)
                    {
                        // Every row is re-tagged with the set ID, whatever CalculationID it
                        // arrived with.
                        ele.CalculationID = input.CalculationXajRainfallID;
                        rList.Add(ele);
                    }
                }
                await _xajRainfallRepository.InsertManyAsync(ObjectMapper.Map<List<XajRainfallDto>, List<XajRainfall>>(rList)).ConfigureAwait(false);
            }

            //处理Evaporate
            if (input.EvaporateLists != null && input.EvaporateLists.Count > 0 && input.EvaporateLists[0][0].CalculationID != null && input.EvaporateLists[0][0].CalculationID != Guid.Empty)
            {
                if (flagSaveas || input.CalculationXajEvaporateID == null || input.CalculationXajEvaporateID == Guid.Empty)
                {
                    var caldto = new CalculationDto();
                    caldto.CalculationLabel = "";
                    caldto.CalculationType = nameof(XajEvaporate);
                    var calitem = await _commonAppService.SaveCalculation(caldto).ConfigureAwait(false);
                    input.CalculationXajEvaporateID = calitem.Id;
                }
                else
                {
                    await _xajEvaporateRepository.DeleteManyAsync(await _xajEvaporateRepository.GetListAsync(x => x.CalculationID == input.CalculationXajEvaporateID).ConfigureAwait(false)).ConfigureAwait(false);
                }
                List<XajEvaporateDto> eList = new List<XajEvaporateDto>();
                foreach (var list in input.EvaporateLists)
                {
                    foreach (var ele in list)
                    {
                        ele.CalculationID = input.CalculationXajEvaporateID;
                        eList.Add(ele);
                    }
                }
                await _xajEvaporateRepository.InsertManyAsync(ObjectMapper.Map<List<XajEvaporateDto>, List<XajEvaporate>>(eList)).ConfigureAwait(false);
            }

            //处理Watershed
            if (input.Watershed != null && input.Watershed.CalculationID != null && input.Watershed.CalculationID != Guid.Empty)
            {
                if (flagSaveas || input.CalculationXajWatershedID == null || input.CalculationXajWatershedID == Guid.Empty)
                {
                    var caldto = new CalculationDto();
                    caldto.CalculationLabel = "";
                    caldto.CalculationType = nameof(XajWatershed);
                    var calitem = await _commonAppService.SaveCalculation(caldto).ConfigureAwait(false);
                    input.CalculationXajWatershedID = calitem.Id;
                }
                else
                {
                    // Deletes both the top-level row and the subwatershed rows of the old set
                    // before both are reinserted.
                    await _xajWatershedRepository.DeleteManyAsync(await _xajWatershedRepository.GetListAsync(x => x.CalculationID == input.CalculationXajWatershedID).ConfigureAwait(false)).ConfigureAwait(false);
                }
                input.Watershed.CalculationID = input.CalculationXajWatershedID;
                var result = await _xajWatershedRepository.InsertAsync(ObjectMapper.Map<XajWatershedDto, XajWatershed>(input.Watershed)).ConfigureAwait(false);
                // SubWatershedList must not be null, or this loop throws.
                foreach (var sub in input.Watershed.SubWatershedList)
                {
                    sub.CalculationID = input.CalculationXajWatershedID;
                    sub.Pid = result.Id;
                }
                await _xajWatershedRepository.InsertManyAsync(ObjectMapper.Map<List<XajWatershedDto>, List<XajWatershed>>(input.Watershed.SubWatershedList)).ConfigureAwait(false);
            }
            //查询Watershed
            var watershedQuery = await _xajWatershedRepository.GetQueryableAsync().ConfigureAwait(false);
            watershedQuery = watershedQuery.Where(x => x.CalculationID == input.CalculationXajWatershedID);

            //处理BasinPAndE
            //BasinP
            if (input.BasinPLists != null && input.BasinPLists.Count > 0 && input.BasinPLists[0][0].CalculationID != null && input.BasinPLists[0][0].CalculationID != Guid.Empty)
            {
                if (flagSaveas || input.CalculationXajBasinPAndEID == null || input.CalculationXajBasinPAndEID == Guid.Empty)
                {
                    var caldto = new CalculationDto();
                    caldto.CalculationLabel = "";
                    caldto.CalculationType = nameof(XajBasinPAndE);
                    var calitem = await _commonAppService.SaveCalculation(caldto).ConfigureAwait(false);
                    input.CalculationXajBasinPAndEID = calitem.Id;
                }
                else
                {
                    // Deletes only the rainfall weights, so the evaporation weights of the same
                    // set stay for the block below.
                    await _xajBasinPAndERepository.DeleteManyAsync(await _xajBasinPAndERepository.GetListAsync(x => x.CalculationID == input.CalculationXajBasinPAndEID && x.FlagRainfall).ConfigureAwait(false)).ConfigureAwait(false);
                }

                List<XajBasinPAndEDto> dtoList = new List<XajBasinPAndEDto>();
                foreach (var list in input.BasinPLists)
                {
                    foreach (var ele in list)
                    {
                        ele.CalculationID = input.CalculationXajBasinPAndEID;
                        // The flag is forced to true, since it is what separates rainfall rows
                        // from evaporation rows in GetAsync.
                        ele.FlagRainfall = true;
                        dtoList.Add(ele);
                    }
                }
                await _xajBasinPAndERepository.InsertManyAsync(ObjectMapper.Map<List<XajBasinPAndEDto>, List<XajBasinPAndE>>(dtoList)).ConfigureAwait(false);
            }
            //BasinE
            if (input.BasinEmLists != null && input.BasinEmLists.Count > 0 && input.BasinEmLists[0][0].CalculationID != null && input.BasinEmLists[0][0].CalculationID != Guid.Empty)
            {
                // On a normal save, only the old evaporation weights of the set are deleted, and
                // the rainfall weights are left alone.
                if (!flagSaveas && input.CalculationXajBasinPAndEID != null)
                {
                    await _xajBasinPAndERepository.DeleteManyAsync(await _xajBasinPAndERepository.GetListAsync(x => x.CalculationID == input.CalculationXajBasinPAndEID && !x.FlagRainfall).ConfigureAwait(false)).ConfigureAwait(false);
                }
                List<XajBasinPAndEDto> dtoList = new List<XajBasinPAndEDto>();
                foreach (var list in input.BasinEmLists)
                {
                    foreach (var ele in list)
                    {
                        ele.CalculationID = input.CalculationXajBasinPAndEID;
                        ele.FlagRainfall = false;
                        dtoList.Add(ele);
                    }
                }
                await _xajBasinPAndERepository.InsertManyAsync(ObjectMapper.Map<List<XajBasinPAndEDto>, List<XajBasinPAndE>>(dtoList)).ConfigureAwait(false);
            }


            //处理模型自身是否SaveAs
            //新增
            if (flagSaveas || input.Id == Guid.Empty)
            {
                input.Id = Guid.Empty;
                var item = ObjectMapper.Map<XajModelDto, XajModel>(input);
                XajModel saveitem = await _repository.InsertAsync(item).ConfigureAwait(false);
                input.Id = saveitem.Id;
            }
            else
            {
                // GetAsync throws if the Id no longer exists. Otherwise the DTO's values are
                // mapped onto the loaded entity.
                var item = await _repository.GetAsync(input.Id).ConfigureAwait(false);
                ObjectMapper.Map<XajModelDto, XajModel>(input, item);
                await _repository.UpdateAsync(item).ConfigureAwait(false);
            }


            // Returns the input with its set IDs, CalculationID and scheme Id filled in. Nothing
            // is recomputed here.
            return input;
        }
        /// <summary>
        /// 删除5000条雨量数据,返回剩余数量
        /// </summary>
        /// <returns></returns>
        public async Task<int> DeleteR()
        {
            // Removal needs the delete permission, even though it touches rainfall rows rather
            // than schemes.
            await CheckDeletePolicyAsync().ConfigureAwait(false);
            int num = 0;
            int count = 0;
            // With the filter off, soft-deleted rows are counted and removed as well, and
            // HardDeleteAsync removes them physically.
            using (_dataFilter.Disable<ISoftDelete>())
            {
                var query = await _xajRainfallRepository.GetQueryableAsync().ConfigureAwait(false);
                // Counts rainfall rows of every scheme, not just one set.
                count = query.Count();
                List<XajRainfall> list = new List<XajRainfall>();
                // Takes the first rows in whatever order the store returns them, up to 5000.
                foreach (var item in query)
                {
                    list.Add(item);
                    num++;
                    // The loop stops once the counter reaches 5000, which limits how many rows are
                    // removed in one call. Callers repeat until the returned remainder reaches
                    // zero or below.
                    if (num >= 5000)
                    {
                        break;
                    }
                }
                await _xajRainfallRepository.HardDeleteAsync(list).ConfigureAwait(false);
            }

            // Example: with 12000 rows, 5000 are removed and 7000 is returned. With 300 rows, all
            // are removed and 0 is returned.
            return count - num;

        }
        #region 模型类函数

        #region 新安江
        /// <summary>
        /// The path is relative to the working directory. The file holds 18 values, one per line,
        /// with one skipped line after each of C, IM and KI. double.Parse follows the current
        /// culture, and a file that ends early throws ArgumentNullException.
        /// </summary>
        private void ParameterReadFromFile(XajParameter parameter)
        {
            string filepath = Path.Combine("data", "parameter.txt");
            using (StreamReader sr = new StreamReader(filepath))
            {
                parameter.KC = double.Parse(sr.ReadLine());
                parameter.UM = double.Parse(sr.ReadLine());
                parameter.LM = double.Parse(sr.ReadLine());
                parameter.C = double.Parse(sr.ReadLine());
                sr.ReadLine();
                parameter.WM = double.Parse(sr.ReadLine());
                parameter.B = double.Parse(sr.ReadLine());
                parameter.IM = double.Parse(sr.ReadLine());
                sr.ReadLine();
                parameter.SM = double.Parse(sr.ReadLine());
                parameter.EX = double.Parse(sr.ReadLine());
                parameter.KG = double.Parse(sr.ReadLine());
                parameter.KI = double.Parse(sr.ReadLine());
                sr.ReadLine();
                parameter.CS = double.Parse(sr.ReadLine());
                parameter.CI = double.Parse(sr.ReadLine());
                parameter.CG = double.Parse(sr.ReadLine());
                parameter.CR = double.Parse(sr.ReadLine());
                parameter.KE = double.Parse(sr.ReadLine());
                parameter.XE = double.Parse(sr.ReadLine());
            }
        }

        /// <summary>
        /// Sets Dt on the state and also returns it. InitAsync ignores the return value.
        /// </summary>
        private double StateReadFromFile(XajState state)
        {
            string filepath = Path.Combine("data", "time.txt");
            using (StreamReader sr = new StreamReader(filepath))
            {
                state.Dt = double.Parse(sr.ReadLine());
            }

            return state.Dt;
        }

        /// <summary>
        /// The first line is "rows\tcolumns", for example "3\t2" for a 3×2 matrix. Each following
        /// line needs at least that many tab-separated values, and extra columns are ignored.
        /// </summary>
        private double[,] IOReadFromFileP()
        {
            using StreamReader rd = new StreamReader("data/P.txt");
            string[] words = rd.ReadLine().Split('\t');
            int nz = int.Parse(words[0]);
            int nP = int.Parse(words[1]);
            double[,] P = new double[nz, nP];
            for (int i = 0; i < nz; i++)
            {
                words = rd.ReadLine().Split('\t');
                for (int j = 0; j < nP; j++)
                {
                    P[i, j] = double.Parse(words[j]);
                }
            }

            return P;
        }

        /// <summary>
        /// Same layout as the rainfall file, read from data/EM.txt.
        /// </summary>
        private double[,] IOReadFromFileE()
        {
            using StreamReader rd = new StreamReader("data/EM.txt");
            string[] words = rd.ReadLine().Split('\t');
            int nz = int.Parse(words[0]);
            int nE = int.Parse(words[1]);
            double[,] E = new double[nz, nE];
            for (int i = 0; i < nz; i++)
            {
                words = rd.ReadLine().Split('\t');
                for (int j = 0; j < nE; j++)
                {
                    E[i, j] = double.Parse(words[j]);
                }
            }

            return E;
        }

        /// <summary>
        /// The file lists, in order: name, area, rain station count, evaporation station count,
        /// subwatershed count, and one line of subwatershed areas. Then come one line of rain
        /// weights and one line of evaporation weights per subwatershed (rows are subwatersheds,
        /// columns are stations), a line of rain station names, and a line of evaporation station
        /// names, all tab-separated.
        /// </summary>
        private void WatershedReadFromFile(XajWatershed watershed)
        {
            string filepath = Path.Combine("data", "watershed.txt");
            using (StreamReader sr = new StreamReader(filepath))
            {
                watershed.Name = sr.ReadLine();
                watershed.Area = double.Parse(sr.ReadLine());
                watershed.NumRainfallStation = int.Parse(sr.ReadLine());
                watershed.NumEvaporationStation = int.Parse(sr.ReadLine());
                watershed.NumSubWatershed = int.Parse(sr.ReadLine());
                watershed.AreaSubWatershedArr = new double[watershed.NumSubWatershed];
                string[] words = sr.ReadLine().Split('\t');
                for (int j = 0; j < watershed.NumSubWatershed; j++)
                {
                    watershed.AreaSubWatershedArr[j] = double.Parse(words[j]);
                }
                watershed.RateRainfallStationArr = new double[watershed.NumSubWatershed, watershed.NumRainfallStation];
                for (int i = 0; i < watershed.NumSubWatershed; i++)
                {
                    words = sr.ReadLine().Split('\t');
                    for (int j = 0; j < watershed.NumRainfallStation; j++)
                    {
                        watershed.RateRainfallStationArr[i, j] = double.Parse(words[j]);
                    }
                }
                watershed.RateEvaporationStationArr = new double[watershed.NumSubWatershed, watershed.NumEvaporationStation];
                for (int i = 0; i < watershed.NumSubWatershed; i++)
                {
                    words = sr.ReadLine().Split('\t');
                    for (int j = 0; j < watershed.NumEvaporationStation; j++)
                    {
                        watershed.RateEvaporationStationArr[i, j] = double.Parse(words[j]);
                    }
                }
                watershed.NameRainfallStationArr = new string[watershed.NumRainfallStation];
                words = sr.ReadLine().Split('\t');
                for (int j = 0; j < watershed.NumRainfallStation; j++)
                {
                    watershed.NameRainfallStationArr[j] = words[j];
                }
                watershed.NameEvaporationStationArr = new string[watershed.NumEvaporationStation];
                words = sr.ReadLine().Split('\t');
                for (int j = 0; j < watershed.NumEvaporationStation; j++)
                {
                    watershed.NameEvaporationStationArr[j] = words[j];
                }
            }



        }

        /// <summary>
        /// Overwrites data/Q.txt with one value per line, each with three decimals in the current
        /// culture's format.
        /// </summary>
        private void IOWriteToFile(double[] Q)
        {

            using (StreamWriter wr = new StreamWriter("data/Q.txt"))
            {
                for (int i = 0; i < Q.Length; i++)
                {
                    wr.WriteLine(Q[i].ToString("F3"));
                }
            }
        }

        #endregion
        #endregion
    }
}

/*
 * Serves water surface profile calculations as an application service on top of the generic CRUD
 * base. Each profile points to one calculation header plus five separate group calculation IDs,
 * and each group ID owns one table of child rows (section designs, longitudinal designs, section
 * layouts, surface conditions, flood routing conditions). GetAsync gathers those rows by group ID.
 * SaveModelDtoAsync writes the header first, then replaces or creates each group before inserting
 * or updating the profile. Cal and CalById map a DTO to the entity, run its computation and map
 * back without saving, while ImportFromUpload builds the same DTO shape from uploaded text files.
 */
using AutoMapper.Internal.Mappers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ClassLibrary;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.ObjectMapping;

namespace Sylavex.EngineeringService.WaterSurfaceProfiles
{
    public class WaterSurfaceProfileAppService : CrudAppService<WaterSurfaceProfile, WaterSurfaceProfileDto, Guid, GetInputDto, CreateUpdateWaterSurfaceProfileDto, CreateUpdateWaterSurfaceProfileDto>, IWaterSurfaceProfileAppService
    {
        /// <summary>
        /// Typed profile repository, also handed to the CRUD base; used directly so queries and
        /// lookups skip the base's default mapping path.
        /// </summary>
        private readonly IWaterSurfaceProfileRepository _repository;
        /// <summary>
        /// Each child repository below stores rows tagged with a CalculationID that equals one of
        /// the profile's group IDs, not the profile's own Id.
        /// </summary>
        private readonly IRepository<RiverSectionDesign> _riverSectionDesignRepository;
        private readonly IRepository<LongitudinalProfileDesign> _longitudinalProfileDesignRepository;
        private readonly IRepository<HorizontalSectionLayout> _horizontalSectionLayoutRepository;
        private readonly IRepository<WaterSurfaceCondition> _waterSurfaceConditionRepository;
        private readonly IRepository<FloodRountingCondition> _floodRountingConditionRepository;
        private readonly IRepository<WaterSurfaceCurveDataArray> _waterSurfaceCurveDataArrayRepository;
        private readonly IRepository<WaterSurfaceCurveResult> _waterSurfaceCurveResultRepository;
        /// <summary>
        /// Loads and saves the calculation header records that both the profile and each child
        /// group are attached to.
        /// </summary>
        private readonly ICommonAppService _commonAppService;

        /// <summary>
        /// Reading one profile and listing profiles share the base permission, while create, update
        /// and delete each need their own child permission.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "EngineeringService.WaterSurfaceProfile";
        protected override string GetListPolicyName { get; set; } = "EngineeringService.WaterSurfaceProfile";
        protected override string CreatePolicyName { get; set; } = "EngineeringService.WaterSurfaceProfile.Create";
        protected override string UpdatePolicyName { get; set; } = "EngineeringService.WaterSurfaceProfile.Update";
        protected override string DeletePolicyName { get; set; } = "EngineeringService.WaterSurfaceProfile.Delete";

        public WaterSurfaceProfileAppService(
            ICommonAppService commonAppService,
            IRepository<RiverSectionDesign> riverSectionDesignRepository,
            IRepository<LongitudinalProfileDesign> longitudinalProfileDesignRepository,
            IRepository<HorizontalSectionLayout> horizontalSectionLayoutRepository,
            IRepository<WaterSurfaceCondition> waterSurfaceConditionRepository,
            IRepository<FloodRountingCondition> floodRountingConditionRepository,
            IRepository<WaterSurfaceCurveDataArray> waterSurfaceCurveDataArrayRepository,
            IRepository<WaterSurfaceCurveResult> waterSurfaceCurveResultRepository,
            IWaterSurfaceProfileRepository repository
            ) : base(repository)
        {
            _repository = repository;
            _commonAppService = commonAppService;
            _riverSectionDesignRepository = riverSectionDesignRepository;
            _longitudinalProfileDesignRepository = longitudinalProfileDesignRepository;
            _horizontalSectionLayoutRepository = horizontalSectionLayoutRepository;
            _waterSurfaceConditionRepository = waterSurfaceConditionRepository;
            _floodRountingConditionRepository = floodRountingConditionRepository;
            _waterSurfaceCurveDataArrayRepository = waterSurfaceCurveDataArrayRepository;
            _waterSurfaceCurveResultRepository = waterSurfaceCurveResultRepository;


        }

        public async Task<WaterSurfaceProfileDto> GetByCalculationID(Guid calId)
        {

            // Takes the first profile whose header CalculationID matches. When none matches, the
            // caller gets null rather than an exception, then GetAsync reloads it by Id to attach
            // the child lists and header.
            var item = (await _repository.GetQueryableAsync())
                .Where(w => w.CalculationID == calId)
                .FirstOrDefault();
            if (item == null) return null;
            return await GetAsync(item.Id);
        }

        public override async Task<WaterSurfaceProfileDto> GetAsync(Guid id)
        {
            // The permission check runs before the lookup, so an unauthorized caller fails even
            // for an Id that does not exist.
            await CheckGetPolicyAsync();
            var item = await _repository.FindAsync(id);
            // FindAsync is used instead of GetAsync so a missing profile yields null; CalById
            // relies on this and turns the null into EntityNotFoundException itself.
            if (item == null) return null;


            // Each child list is fetched by its own group ID rather than by the profile Id.
            // Section designs are ordered by DmTypeNumber; the other four lists are ordered by
            // Mileage so rows come back in sequence along the river. A null group ID matches no
            // rows and gives an empty list.
            item.RsdList = (await _riverSectionDesignRepository.GetListAsync(x => x.CalculationID == item.CalculationRiverSectionDesignID))
                            .OrderBy(x => x.DmTypeNumber)
                            .ToList();

            item.LpdList = (await _longitudinalProfileDesignRepository.GetListAsync(x => x.CalculationID == item.CalculationLongitudinalProfileDesignID))
                            .OrderBy(x => x.Mileage)
                            .ToList();

            item.HslList = (await _horizontalSectionLayoutRepository.GetListAsync(x => x.CalculationID == item.CalculationHorizontalSectionLayoutID))
                            .OrderBy(x => x.Mileage)
                            .ToList();

            item.WscList = (await _waterSurfaceConditionRepository.GetListAsync(x => x.CalculationID == item.CalculationWaterSurfaceConditionID))
                            .OrderBy(x => x.Mileage)
                            .ToList();

            item.FrcList = (await _floodRountingConditionRepository.GetListAsync(x => x.CalculationID == item.CalculationFloodRountingConditionID))
                            .OrderBy(x => x.Mileage)
                            .ToList();



            // The header is attached after mapping because it lives in a different service and is
            // not part of the entity graph.
            var dto = ObjectMapper.Map<WaterSurfaceProfile, WaterSurfaceProfileDto>(item);
            dto.Calculation = await _commonAppService.GetCalculation(item.CalculationID);
            return dto;
        }

        /// <summary>
        /// Builds a profile DTO from uploaded text files without saving anything. Files are matched
        /// by substring of their file name and only the first match per kind is used, so uploading
        /// two files whose names contain the same kind keeps whichever comes first in the list.
        /// </summary>
        public WaterSurfaceProfileDto ImportFromUpload(List<IFormFile> files)
        {
            string modelName = "WaterSurfaceProfile";
            string CalculationType;
            var item = new WaterSurfaceProfileDto();

            var file = files.Where(x => x.FileName.Contains(modelName)).FirstOrDefault();
            // The profile file is mandatory: with no matching file, or a file that yields no rows,
            // the whole import returns null even if child files were supplied.
            if (file == null) return null;
            // Only the first parsed row becomes the profile; any further rows in that file are
            // dropped.
            item = SylavexClassLibrary.ImportDataFromUploadTxt(file, typeof(WaterSurfaceProfileDto).GetTypeInfo()).OfType<WaterSurfaceProfileDto>().FirstOrDefault();
            if (item == null) return null;
            CalculationType = "RiverSectionDesign";
            // Child files are optional; a missing one leaves that list as the imported profile row
            // left it.
            file = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
            if (file != null) item.RsdList = SylavexClassLibrary.ImportDataFromUploadTxt(file, typeof(RiverSectionDesignDto).GetTypeInfo()).OfType<RiverSectionDesignDto>().ToList();

            CalculationType = "LongitudinalProfileDesign";
            file = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
            if (file != null) item.LpdList = SylavexClassLibrary.ImportDataFromUploadTxt(file, typeof(LongitudinalProfileDesignDto).GetTypeInfo()).OfType<LongitudinalProfileDesignDto>().ToList();

            CalculationType = "HorizontalSectionLayout";
            file = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
            if (file != null) item.HslList = SylavexClassLibrary.ImportDataFromUploadTxt(file, typeof(HorizontalSectionLayoutDto).GetTypeInfo()).OfType<HorizontalSectionLayoutDto>().ToList();

            CalculationType = "WaterSurfaceCondition";
            file = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
            if (file != null) item.WscList = SylavexClassLibrary.ImportDataFromUploadTxt(file, typeof(WaterSurfaceConditionDto).GetTypeInfo()).OfType<WaterSurfaceConditionDto>().ToList();

            CalculationType = "FloodRountingCondition";
            file = files.Where(x => x.FileName.Contains(CalculationType)).FirstOrDefault();
            if (file != null) item.FrcList = SylavexClassLibrary.ImportDataFromUploadTxt(file, typeof(FloodRountingConditionDto).GetTypeInfo()).OfType<FloodRountingConditionDto>().ToList();

            // Round trip through the entity and back, so the returned DTO carries only what the
            // entity mapping keeps and any conversions the mapping profiles apply.
            var waterSurfaceProfile = ObjectMapper.Map<WaterSurfaceProfileDto, WaterSurfaceProfile>(item);
            item = ObjectMapper.Map<WaterSurfaceProfile, WaterSurfaceProfileDto>(waterSurfaceProfile);
            return item;
        }


        /// <summary>
        /// Computes results for a DTO supplied by the caller; nothing is read from or written to
        /// storage, so unsaved edits can be calculated.
        /// </summary>
        public ActionResult<WaterSurfaceProfileDto> Cal(WaterSurfaceProfileDto dto)
        {
            var model = ObjectMapper.Map<WaterSurfaceProfileDto, WaterSurfaceProfile>(dto);
            // WtsfSub works on the entity's own fields and child lists, so the DTO must already
            // contain every list the computation reads.
            model.WtsfSub();
            // Mapping back returns the computed values to the client on the same DTO type.
            dto = ObjectMapper.Map<WaterSurfaceProfile, WaterSurfaceProfileDto>(model);
            return dto;
        }

        /// <summary>
        /// Same computation as Cal, but starting from the stored profile with its child lists
        /// loaded and ordered by GetAsync; the result is returned, not saved.
        /// </summary>
        public async Task<WaterSurfaceProfileDto> CalById(Guid id)
        {
            var dto = await GetAsync(id);
            if (dto == null) throw new EntityNotFoundException(typeof(WaterSurfaceProfile), id);
            var model = ObjectMapper.Map<WaterSurfaceProfileDto, WaterSurfaceProfile>(dto);
            model.WtsfSub();
            dto = ObjectMapper.Map<WaterSurfaceProfile, WaterSurfaceProfileDto>(model);
            return dto;
        }

        public async Task<WaterSurfaceProfileDto> SaveModelDtoAsync(WaterSurfaceProfileDto input, bool flagSaveas = false)
        {
            // Save-as always creates a new record, so it needs the create permission even when the
            // input has an Id; otherwise an empty Id means create and any other means update.
            if (flagSaveas || input.Id == Guid.Empty) await CheckCreatePolicyAsync();
            else await CheckUpdatePolicyAsync();

            // A client may omit the header; an empty one is created so SaveCalculation can still
            // assign it an Id.
            if (input.Calculation == null) input.Calculation = new CalculationDto();
            if (flagSaveas && input.CalculationID != null)
            {
                // For save-as, the scheme name gets a fixed suffix and the header Id is cleared,
                // so SaveCalculation receives it as a new header instead of overwriting the
                // source's.
                input.Calculation.SchemeName += "-副本";
                input.Calculation.Id = Guid.Empty;
            }

            input.Calculation.CalculationLabel = "水面线计算";
            input.Calculation.CalculationType = "WaterSurfaceProfile";
            // The header is saved first so its Id can be copied into CalculationID before the
            // profile itself is inserted or updated at the end.
            input.Calculation = await _commonAppService.SaveCalculation(input.Calculation);
            input.CalculationID = input.Calculation.Id;

            #region  RsdList
            // A list is written only when its first row has no group ID yet. A list whose first
            // row already carries one, for example rows loaded through GetAsync, is left as
            // stored. An empty or null list also leaves the stored group alone.
            if (input.RsdList != null && input.RsdList.Count > 0 && input.RsdList[0].CalculationID == Guid.Empty)
            {
                // On save-as, or when the profile has no group yet, a new group calculation is
                // created so the rows do not overwrite another profile's group. Otherwise the old
                // rows of the existing group are deleted first, which gives replace semantics: two
                // saves of a three-row list leave three rows, not six.
                if (flagSaveas || input.CalculationRiverSectionDesignID == Guid.Empty || input.CalculationRiverSectionDesignID == null)
                {
                    var caldto = new CalculationDto();
                    caldto.CalculationLabel = "";
                    caldto.CalculationType = "RiverSectionDesign";
                    var calitem = await _commonAppService.SaveCalculation(caldto);
                    input.CalculationRiverSectionDesignID = calitem.Id;
                }
                else await _riverSectionDesignRepository.DeleteManyAsync(await _riverSectionDesignRepository.GetListAsync(x => x.CalculationID == input.CalculationRiverSectionDesignID));
                // Every row is stamped with the group ID before insert, since this tag is what
                // GetAsync filters on.
                foreach (var item in input.RsdList) item.CalculationID = input.CalculationRiverSectionDesignID;
                await _riverSectionDesignRepository.InsertManyAsync(ObjectMapper.Map<List<RiverSectionDesignDto>, List<RiverSectionDesign>>(input.RsdList));
            }
            #endregion

            #region  LpdList
            // Same replace-or-create rule as the section design list, applied to longitudinal
            // design rows and their own group ID.
            if (input.LpdList != null && input.LpdList.Count > 0 && input.LpdList[0].CalculationID == Guid.Empty)
            {
                if (flagSaveas || input.CalculationLongitudinalProfileDesignID == Guid.Empty || input.CalculationLongitudinalProfileDesignID == null)
                {
                    var caldto = new CalculationDto();
                    caldto.CalculationLabel = "";
                    caldto.CalculationType = "LongitudinalProfileDesign";
                    var calitem = await _commonAppService.SaveCalculation(caldto);
                    input.CalculationLongitudinalProfileDesignID = calitem.Id;
                }
                else await _longitudinalProfileDesignRepository.DeleteManyAsync(await _longitudinalProfileDesignRepository.GetListAsync(x => x.CalculationID == input.CalculationLongitudinalProfileDesignID));
                foreach (var item in input.LpdList) item.CalculationID = input.CalculationLongitudinalProfileDesignID;
                await _longitudinalProfileDesignRepository.InsertManyAsync(ObjectMapper.Map<List<LongitudinalProfileDesignDto>, List<LongitudinalProfileDesign>>(input.LpdList));
            }
            #endregion

            #region HslList
            // Same replace-or-create rule, applied to horizontal section layout rows.
            if (input.HslList != null && input.HslList.Count > 0 && input.HslList[0].CalculationID == Guid.Empty)
            {
                if (flagSaveas || input.CalculationHorizontalSectionLayoutID == Guid.Empty || input.CalculationHorizontalSectionLayoutID == null)
                {
                    var caldto = new CalculationDto();
                    caldto.CalculationLabel = "";
                    caldto.CalculationType = "HorizontalSectionLayout";
                    var calitem = await _commonAppService.SaveCalculation(caldto);
                    input.CalculationHorizontalSectionLayoutID = calitem.Id;
                }
                else await _horizontalSectionLayoutRepository.DeleteManyAsync(await _horizontalSectionLayoutRepository.GetListAsync(x => x.CalculationID == input.CalculationHorizontalSectionLayoutID));
                foreach (var item in input.HslList) item.CalculationID = input.CalculationHorizontalSectionLayoutID;
                await _horizontalSectionLayoutRepository.InsertManyAsync(ObjectMapper.Map<List<HorizontalSectionLayoutDto>, List<HorizontalSectionLayout>>(input.HslList));
            }
            #endregion

            #region WscList
            // Same replace-or-create rule, applied to water surface condition rows.
            if (input.WscList != null && input.WscList.Count > 0 && input.WscList[0].CalculationID == Guid.Empty)
            {
                if (flagSaveas || input.CalculationWaterSurfaceConditionID == Guid.Empty || input.CalculationWaterSurfaceConditionID == null)
                {
                    var caldto = new CalculationDto();
                    caldto.CalculationLabel = "";
                    caldto.CalculationType = "WaterSurfaceCondition";
                    var calitem = await _commonAppService.SaveCalculation(caldto);
                    input.CalculationWaterSurfaceConditionID = calitem.Id;
                }
                else await _waterSurfaceConditionRepository.DeleteManyAsync(await _waterSurfaceConditionRepository.GetListAsync(x => x.CalculationID == input.CalculationWaterSurfaceConditionID));
                foreach (var item in input.WscList) item.CalculationID = input.CalculationWaterSurfaceConditionID;
                await _waterSurfaceConditionRepository.InsertManyAsync(ObjectMapper.Map<List<WaterSurfaceConditionDto>, List<WaterSurfaceCondition>>(input.WscList));
            }
            #endregion

            #region FrcList
            // Same replace-or-create rule, applied to flood routing condition rows.
            if (input.FrcList != null && input.FrcList.Count > 0 && input.FrcList[0].CalculationID == Guid.Empty)
            {
                if (flagSaveas || input.CalculationFloodRountingConditionID == Guid.Empty || input.CalculationFloodRountingConditionID == null)
                {
                    var caldto = new CalculationDto();
                    caldto.CalculationLabel = "";
                    caldto.CalculationType = "FloodRountingCondition";
                    var calitem = await _commonAppService.SaveCalculation(caldto);
                    input.CalculationFloodRountingConditionID = calitem.Id;
                }
                else await _floodRountingConditionRepository.DeleteManyAsync(await _floodRountingConditionRepository.GetListAsync(x => x.CalculationID == input.CalculationFloodRountingConditionID));
                foreach (var item in input.FrcList) item.CalculationID = input.CalculationFloodRountingConditionID;
                await _floodRountingConditionRepository.InsertManyAsync(ObjectMapper.Map<List<FloodRountingConditionDto>, List<FloodRountingCondition>>(input.FrcList));
            }
            #endregion

            // This runs after all groups are settled, so the stored profile records the group IDs
            // that were just created.
            if (flagSaveas || input.Id == Guid.Empty)
            {
                // The Id is cleared on save-as so the insert gets a fresh key and the source
                // profile is left unchanged; the new key is copied back so the caller can continue
                // with the saved record.
                input.Id = Guid.Empty;
                var item = ObjectMapper.Map<WaterSurfaceProfileDto, WaterSurfaceProfile>(input);
                var saveitem = await _repository.InsertAsync(item);
                input.Id = saveitem.Id;
            }
            else
            {
                // The repository's GetAsync throws when the Id does not exist, so updating a
                // deleted profile fails instead of silently creating one. The DTO is mapped onto
                // the loaded entity so fields the mapping does not touch keep their stored values.
                var item = await _repository.GetAsync(input.Id);
                ObjectMapper.Map(input, item);
                await _repository.UpdateAsync(item);
            }
            // The returned DTO is the input with its Ids filled in; its lists are not reloaded or
            // reordered.
            return input;
        }

    }
}

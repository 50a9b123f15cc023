/*
 * Registers AutoMapper type maps that copy values between the engineering service's domain
 * entities and their data transfer objects by matching member names. All configuration sits in the
 * constructor, which runs when the profile is instantiated for a mapper configuration. After that,
 * each Map call between a registered pair follows these rules. Most entities get a two-way map to
 * their main DTO through ReverseMap and a one-way map from their create/update DTO, and some also
 * get one-way maps to select or table DTOs. A few maps add extra steps: flood-routing and
 * design-flood maps chain MapDoublePrecision(3), and the dam-crest and foundation-beam maps
 * serialize a member into a JSON string after the member copy.
 */
using AutoMapper;
using Sylavex.EngineeringService.Calculations;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.CurveZavs;
using Sylavex.EngineeringService.Projects.Dtos;
using Sylavex.EngineeringService.StormDesignFloods;
using Sylavex.EngineeringService.StormDesignFloods.Dtos;
using Sylavex.EngineeringService.Projects;
using Sylavex.EngineeringService.FloodRountings;
using Sylavex.EngineeringService.FloodRountings.Dtos;
using Sylavex.EngineeringService.CurveZavs.Dtos;
using Sylavex.EngineeringService.DischargeCapacitys;
using Sylavex.EngineeringService.DischargeCapacitys.Dtos;
using Sylavex.EngineeringService.FloodForecasts;
using Sylavex.EngineeringService.FloodForecasts.Dtos;
using Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos;
using Sylavex.EngineeringService.WaterSurfaceProfiles;
using Sylavex.EngineeringService.XajModels.Dtos;
using Sylavex.EngineeringService.XajModels;
using Sylavex.EngineeringService.SluiceSeepages;
using Sylavex.EngineeringService.SluiceSeepages.Dtos;
using Sylavex.EngineeringService.SluiceHydraulics;
using Sylavex.EngineeringService.SluiceHydraulics.Dtos;
using Sylavex.EngineeringService.SteadyUniformFlows;
using Sylavex.EngineeringService.SteadyUniformFlows.Dtos;
using Sylavex.EngineeringService.ConcreteTemperatureSolutions;
using Sylavex.EngineeringService.ConcreteTemperatureSolutions.Dtos;
using Sylavex.EngineeringService.WaterHammers.Dtos;
using Sylavex.EngineeringService.WaterHammers;
using Sylavex.EngineeringService.TunnelStructures;
using Sylavex.EngineeringService.TunnelStructures.Dtos;
using Sylavex.EngineeringService.GravityRetainingWalls;
using Sylavex.EngineeringService.GravityRetainingWalls.Dtos;
using Sylavex.EngineeringService.SideChannelSurfaces;
using Sylavex.EngineeringService.SideChannelSurfaces.Dtos;
using Sylavex.EngineeringService.PenstockDesigns;
using Sylavex.EngineeringService.PenstockDesigns.Dtos;
using Sylavex.EngineeringService.PipeStructuralDesigns;
using Sylavex.EngineeringService.PipeStructuralDesigns.Dtos;
using System.Text.Json;
using Sylavex.EngineeringService.ProfitingRegulations;
using Sylavex.EngineeringService.ProfitingRegulations.Dtos;
using Sylavex.EngineeringService.EarthRockDamCrestElevations;
using Sylavex.EngineeringService.EarthRockDamCrestElevations.Dtos;
using Sylavex.EngineeringService.ElasticFoundationBeams;
using Sylavex.EngineeringService.ElasticFoundationBeams.Dtos;

namespace Sylavex.EngineeringService;

/// <summary>
/// Deriving from Profile lets an AutoMapper configuration load these maps. The class keeps no state
/// beyond the registrations made in its constructor.
/// </summary>
public class EngineeringServiceApplicationAutoMapperProfile : Profile
{
    /// <summary>
    /// Each CreateMap is keyed by its source and destination type pair. Asking AutoMapper to map a
    /// pair that is not registered here fails at runtime with a missing type map error, so a new
    /// entity or DTO needs its pairs added in this constructor.
    /// </summary>
    public EngineeringServiceApplicationAutoMapperProfile()
    {
        /* You can configure your AutoMapper mapping configuration here.
         * Alternatively, you can split your mapping configurations
         * into multiple profile classes for a better organization. */

        CreateMap<StormFloodRountingGraph, StormFloodRountingGraphDto>().ReverseMap();
        CreateMap<Sylavex.EngineeringService.Calculations.Calculation, Sylavex.EngineeringService.Calculations.Dtos.CalculationDto>().ReverseMap();
        // Create/update DTOs map only toward the entity. No Calculation-to-input map is
        // registered, so the input shape cannot be produced from an entity through this profile.
        CreateMap<Sylavex.EngineeringService.Calculations.Dtos.CreateUpdateCalculationDto, Sylavex.EngineeringService.Calculations.Calculation>();
        // Select and table DTOs are filled from CalculationDto, so objects already mapped to DTOs
        // can be reshaped without going back to the entity.
        CreateMap<Sylavex.EngineeringService.Calculations.Dtos.CalculationDto, Sylavex.EngineeringService.Calculations.Dtos.CalculationSelectDto>();
        CreateMap<Sylavex.EngineeringService.Calculations.Dtos.CalculationDto, Sylavex.EngineeringService.Calculations.Dtos.CalculationTableDto>();
        // A direct entity-to-table map sits beside the DTO-based one, so either a Calculation or a
        // CalculationDto can produce a CalculationTableDto.
        CreateMap<Sylavex.EngineeringService.Calculations.Calculation, Sylavex.EngineeringService.Calculations.Dtos.CalculationTableDto>();
        CreateMap<Sylavex.EngineeringService.StormDesignFloods.StormDesignFlood, Sylavex.EngineeringService.StormDesignFloods.Dtos.StormDesignFloodDto>().ReverseMap();
        CreateMap<Sylavex.EngineeringService.StormDesignFloods.Dtos.CreateUpdateStormDesignFloodDto, Sylavex.EngineeringService.StormDesignFloods.StormDesignFlood>();
        CreateMap<Sylavex.EngineeringService.StormDesignFloods.DesignStormResult, Sylavex.EngineeringService.StormDesignFloods.Dtos.DesignStormResultDto>().ReverseMap();
        CreateMap<CreateUpdateDesignStormResultDto, DesignStormResult>();
        CreateMap<StormDesignFloodDto, StormDesignFloodSelectDto>();
        CreateMap<StormDesignFloodDto, StormDesignFloodTableDto>();
        // MapDoublePrecision(3) is chained onto the entity-to-DTO expression before ReverseMap is
        // called, so it configures that forward direction. ReverseMap returns a separate
        // expression for the opposite direction, and this line adds no further settings to it.
        CreateMap<Sylavex.EngineeringService.StormDesignFloods.DesignFloodResult, Sylavex.EngineeringService.StormDesignFloods.Dtos.DesignFloodResultDto>().MapDoublePrecision(3).ReverseMap();
        CreateMap<Sylavex.EngineeringService.Projects.Project, Sylavex.EngineeringService.Projects.Dtos.ProjectDto>().ReverseMap();
        CreateMap<Sylavex.EngineeringService.Projects.Dtos.CreateUpdateProjectDto, Sylavex.EngineeringService.Projects.Project>();
        CreateMap<Sylavex.EngineeringService.Projects.Dtos.ProjectDto, Sylavex.EngineeringService.Projects.Dtos.ProjectSelectDto>();
        CreateMap<Sylavex.EngineeringService.Projects.Dtos.ProjectDto, Sylavex.EngineeringService.Projects.Dtos.ProjectTableDto>();
        CreateMap<Sylavex.EngineeringService.Projects.Project, Sylavex.EngineeringService.Projects.Dtos.ProjectTableDto>();
        CreateMap<Sylavex.EngineeringService.FloodRountings.FloodRountingHydrograph, Sylavex.EngineeringService.FloodRountings.Dtos.FloodRountingHydrographDto>().MapDoublePrecision(3).ReverseMap();
        // Unlike most create/update maps, this one calls ReverseMap, so a FloodRountingHydrograph
        // entity can also be mapped into a CreateUpdateFloodRountingHydrographDto.
        CreateMap<Sylavex.EngineeringService.FloodRountings.Dtos.CreateUpdateFloodRountingHydrographDto, Sylavex.EngineeringService.FloodRountings.FloodRountingHydrograph>().ReverseMap();
        CreateMap<Sylavex.EngineeringService.CurveZavs.Dtos.CreateUpdateCurveZavDto, Sylavex.EngineeringService.CurveZavs.CurveZav>();
        CreateMap<Sylavex.EngineeringService.CurveZavs.CurveZav, Sylavex.EngineeringService.CurveZavs.Dtos.CurveZavDto>().ReverseMap();
        CreateMap<Sylavex.EngineeringService.CurveZavs.CurveZav, Sylavex.EngineeringService.CurveZavs.Dtos.CurveZavTableDto>();
        CreateMap<Sylavex.EngineeringService.DischargeCapacitys.Dtos.CreateUpdateCurveZqDto, Sylavex.EngineeringService.DischargeCapacitys.CurveZq>();
        CreateMap<Sylavex.EngineeringService.DischargeCapacitys.CurveZq, Sylavex.EngineeringService.DischargeCapacitys.Dtos.CurveZqDto>().ReverseMap();
        CreateMap<Sylavex.EngineeringService.DischargeCapacitys.CurveZq, Sylavex.EngineeringService.DischargeCapacitys.Dtos.CurveZqTableDto>();
        CreateMap<Sylavex.EngineeringService.FloodRountings.FloodRountingDataArray, Sylavex.EngineeringService.FloodRountings.Dtos.FloodRountingDataArrayDto>().MapDoublePrecision(3).ReverseMap();
        CreateMap<Sylavex.EngineeringService.FloodRountings.Dtos.CreateUpdateFloodRountingDataArrayDto, Sylavex.EngineeringService.FloodRountings.FloodRountingDataArray>();
        // The flood-routing table DTO maps are one-way and carry the same MapDoublePrecision(3)
        // setting as the main DTO maps, so table output and detail output are configured alike.
        CreateMap<Sylavex.EngineeringService.FloodRountings.FloodRountingDataArray, Sylavex.EngineeringService.FloodRountings.Dtos.FloodRountingDataArrayTableDto>().MapDoublePrecision(3);
        CreateMap<Sylavex.EngineeringService.FloodRountings.FloodRountingHydrograph, Sylavex.EngineeringService.FloodRountings.Dtos.FloodRountingHydrographDto>().MapDoublePrecision(3).ReverseMap();
        CreateMap<Sylavex.EngineeringService.FloodRountings.Dtos.CreateUpdateFloodRountingHydrographDto, Sylavex.EngineeringService.FloodRountings.FloodRountingHydrograph>();
        CreateMap<Sylavex.EngineeringService.FloodRountings.FloodRountingHydrograph, Sylavex.EngineeringService.FloodRountings.Dtos.FloodRountingHydrographTableDto>().MapDoublePrecision(3);
        CreateMap<Sylavex.EngineeringService.FloodRountings.FloodRountingProcess, Sylavex.EngineeringService.FloodRountings.Dtos.FloodRountingProcessDto>().MapDoublePrecision(3).ReverseMap();
        CreateMap<Sylavex.EngineeringService.FloodRountings.Dtos.CreateUpdateFloodRountingProcessDto, Sylavex.EngineeringService.FloodRountings.FloodRountingProcess>();
        CreateMap<Sylavex.EngineeringService.FloodRountings.FloodRountingProcess, Sylavex.EngineeringService.FloodRountings.Dtos.FloodRountingProcessTableDto>().MapDoublePrecision(3);
        CreateMap<Sylavex.EngineeringService.FloodRountings.FloodRountingResult, Sylavex.EngineeringService.FloodRountings.Dtos.FloodRountingResultDto>().MapDoublePrecision(3).ReverseMap();
        CreateMap<Sylavex.EngineeringService.FloodRountings.Dtos.CreateUpdateFloodRountingResultDto, Sylavex.EngineeringService.FloodRountings.FloodRountingResult>();
        CreateMap<Sylavex.EngineeringService.FloodRountings.FloodRountingResult, Sylavex.EngineeringService.FloodRountings.Dtos.FloodRountingResultTableDto>().MapDoublePrecision(3);
        // The FloodRounting parent and its create/update and table maps carry no precision
        // setting. In this group that setting appears only on the child result, process,
        // hydrograph and data-array maps.
        CreateMap<Sylavex.EngineeringService.FloodRountings.FloodRounting, Sylavex.EngineeringService.FloodRountings.Dtos.FloodRountingDto>().ReverseMap();
        CreateMap<Sylavex.EngineeringService.FloodRountings.Dtos.CreateUpdateFloodRountingDto, Sylavex.EngineeringService.FloodRountings.FloodRounting>();
        CreateMap<Sylavex.EngineeringService.FloodRountings.FloodRounting, Sylavex.EngineeringService.FloodRountings.Dtos.FloodRountingTableDto>();
        CreateMap<FloodForecast, FloodForecastDto>().ReverseMap();
        CreateMap<CreateUpdateFloodForecastDto, FloodForecast>();
        // These entity-to-entity maps run in both directions, so FloodForecast values can be
        // copied into a StormDesignFlood or a FloodRounting and back. Destination members with no
        // same-named source member keep their default or existing value.
        CreateMap<FloodForecast, StormDesignFlood>().ReverseMap();
        CreateMap<FloodForecast, FloodRounting>().ReverseMap();
        CreateMap<FloodRountingCondition, FloodRountingConditionDto>().ReverseMap();
        CreateMap<CreateUpdateFloodRountingConditionDto, FloodRountingCondition>();
        // Each water-surface-profile part gets the same pair of maps: two-way to its DTO and
        // one-way from its create/update DTO. None of them adds extra steps.
        CreateMap<HorizontalSectionLayout, HorizontalSectionLayoutDto>().ReverseMap();
        CreateMap<CreateUpdateHorizontalSectionLayoutDto, HorizontalSectionLayout>();
        CreateMap<LongitudinalProfileDesign, LongitudinalProfileDesignDto>().ReverseMap();
        CreateMap<CreateUpdateLongitudinalProfileDesignDto, LongitudinalProfileDesign>();
        CreateMap<RiverSectionDesign, RiverSectionDesignDto>().ReverseMap();
        CreateMap<CreateUpdateRiverSectionDesignDto, RiverSectionDesign>();
        CreateMap<WaterSurfaceCondition, WaterSurfaceConditionDto>().ReverseMap();
        CreateMap<CreateUpdateWaterSurfaceConditionDto, WaterSurfaceCondition>();
        CreateMap<WaterSurfaceCurveDataArray, WaterSurfaceCurveDataArrayDto>().ReverseMap();
        CreateMap<CreateUpdateWaterSurfaceCurveDataArrayDto, WaterSurfaceCurveDataArray>();
        CreateMap<WaterSurfaceCurveResult, WaterSurfaceCurveResultDto>().ReverseMap();
        CreateMap<CreateUpdateWaterSurfaceCurveResultDto, WaterSurfaceCurveResult>();
        CreateMap<WaterSurfaceProfile, WaterSurfaceProfileDto>().ReverseMap();
        CreateMap<CreateUpdateWaterSurfaceProfileDto, WaterSurfaceProfile>();
        // DischargeCapacity follows the same pattern; its input map is written with full
        // namespaces but registers an ordinary one-way pair.
        CreateMap<DischargeCapacity, DischargeCapacityDto>().ReverseMap();
        CreateMap<Sylavex.EngineeringService.DischargeCapacitys.Dtos.CreateUpdateDischargeCapacityDto, Sylavex.EngineeringService.DischargeCapacitys.DischargeCapacity>();
        // Profiting-regulation results and their parent use plain name matching in both
        // directions, plus a one-way input map each.
        CreateMap<ProfitingRegulationResult, ProfitingRegulationResultDto>().ReverseMap();
        CreateMap<CreateUpdateProfitingRegulationResultDto, ProfitingRegulationResult>();
        CreateMap<ProfitingRegulation, ProfitingRegulationDto>().ReverseMap();
        CreateMap<CreateUpdateProfitingRegulationDto, ProfitingRegulation>();

        // Crest-elevation results map both ways by plain member names, while the parent entity
        // below uses separate one-way maps that add a serialization step.
        CreateMap<ErDamCrestElevationResult, ErDamCrestElevationResultDto>().ReverseMap();
        CreateMap<CreateUpdateErDamCrestElevationResultDto, ErDamCrestElevationResult>();


        // This is the entity-to-DTO direction only, with no AfterMap. It has no step that parses
        // WaveStr back into Wave, so members are copied only by name.
        CreateMap<EarthRockDamCrestElevation, EarthRockDamCrestElevationDto>();
        // AfterMap runs after the ordinary member copy, so WaveStr is set here whatever name
        // matching may have put into it.
        CreateMap<CreateUpdateEarthRockDamCrestElevationDto, EarthRockDamCrestElevation>()
    .AfterMap((src, dest) =>
    {
        // A null Wave is stored as an empty string rather than null, so WaveStr always receives a
        // value from this map.
        if (src.Wave != null)
        {
            // Default JsonSerializer options write property names as declared and without
            // indentation. For example, a Wave whose only property was Height = 1.5 would be
            // stored as {"Height":1.5}.
            dest.WaveStr = JsonSerializer.Serialize(src.Wave);
        }
        else
            dest.WaveStr = "";
    });
        // The DTO-to-entity map repeats the same step, so both the create/update path and a full
        // DTO write keep WaveStr in step with Wave. Changing how Wave is stored means changing
        // both lambdas.
        CreateMap<EarthRockDamCrestElevationDto, EarthRockDamCrestElevation>()
            .AfterMap((src, dest) =>
            {
                if (src.Wave != null)
                {
                    dest.WaveStr = JsonSerializer.Serialize(src.Wave);
                }
                else
                    dest.WaveStr = "";
            });

        // This is the entity-to-DTO direction only; no step here reads LoadListStr back into
        // LoadList.
        CreateMap<ElasticFoundationBeam, ElasticFoundationBeamDto>();
        // Same pattern as the crest-elevation maps: after the member copy, LoadList is serialized
        // into LoadListStr, or an empty string is stored when LoadList is null.
        CreateMap<ElasticFoundationBeamDto, ElasticFoundationBeam>()
            .AfterMap((src, dest) =>
            {
                // A non-null but empty LoadList still goes through the serializer, so its stored
                // text differs from the empty string used for null; an empty list is written as
                // [].
                if (src.LoadList != null)
                {
                    dest.LoadListStr = JsonSerializer.Serialize(src.LoadList);
                }
                else
                    dest.LoadListStr = "";
            });
        // Create/update input uses an identical AfterMap. Both lambdas must change together, or
        // LoadListStr will be written differently depending on which DTO was mapped.
        CreateMap<CreateUpdateElasticFoundationBeamDto, ElasticFoundationBeam>()
            .AfterMap((src, dest) =>
            {
                if (src.LoadList != null)
                {
                    dest.LoadListStr = JsonSerializer.Serialize(src.LoadList);
                }
                else
                    dest.LoadListStr = "";
            });


        // Pipe structural design results and the parent design use plain two-way maps plus one-way
        // input maps; neither serializes any member.
        CreateMap<PipeStructuralDesignResult, PipeStructuralDesignResultDto>().ReverseMap();
        CreateMap<CreateUpdatePipeStructuralDesignResultDto, PipeStructuralDesignResult>();
        CreateMap<PipeStructuralDesign, PipeStructuralDesignDto>().ReverseMap();
        CreateMap<CreateUpdatePipeStructuralDesignDto, PipeStructuralDesign>();


        // Each Xaj model part, from the model itself through watershed, rainfall, evaporation and
        // basin data, gets a two-way DTO map and a one-way input map, with no extra steps.
        CreateMap<XajModel, XajModelDto>().ReverseMap();
        CreateMap<CreateUpdateXajModelDto, XajModel>();
        CreateMap<XajParameter, XajParameterDto>().ReverseMap();
        CreateMap<CreateUpdateXajParameterDto, XajParameter>();
        CreateMap<XajWatershed, XajWatershedDto>().ReverseMap();
        CreateMap<CreateUpdateXajWatershedDto, XajWatershed>();
        CreateMap<XajRainfall, XajRainfallDto>().ReverseMap();
        CreateMap<CreateUpdateXajRainfallDto, XajRainfall>();
        CreateMap<XajEvaporate, XajEvaporateDto>().ReverseMap();
        CreateMap<CreateUpdateXajEvaporateDto, XajEvaporate>();
        CreateMap<XajBasinPAndE, XajBasinPAndEDto>().ReverseMap();
        CreateMap<CreateUpdateXajBasinPAndEDto, XajBasinPAndE>();


        // Sluice seepage uses the standard two-way DTO map and one-way input map.
        CreateMap<SluiceSeepage, SluiceSeepageDto>().ReverseMap();
        CreateMap<CreateUpdateSluiceSeepageDto, SluiceSeepage>();

        // SluiceHydraulics
        CreateMap<SluiceHydraulic, SluiceHydraulicDto>().ReverseMap();
        // The input map is one-way, as with the other create/update DTOs.
        CreateMap<CreateUpdateSluiceHydraulicDto, SluiceHydraulic>();

        // Steady uniform flow maps rely only on name matching in both directions.
        CreateMap<SteadyUniformFlow, SteadyUniformFlowDto>().ReverseMap();
        CreateMap<CreateUpdateSteadyUniformFlowDto, SteadyUniformFlow>();

        // Concrete temperature solutions follow the same two-way plus input pattern.
        CreateMap<ConcreteTemperatureSolution, ConcreteTemperatureSolutionDto>().ReverseMap();
        CreateMap<CreateUpdateConcreteTemperatureSolutionDto, ConcreteTemperatureSolution>();

        // Water hammer maps follow the same pattern, with no precision or serialization step.
        CreateMap<WaterHammer, WaterHammerDto>().ReverseMap();
        CreateMap<CreateUpdateWaterHammerDto, WaterHammer>();

        // Tunnel structure maps use plain name matching only.
        CreateMap<TunnelStructure, TunnelStructureDto>().ReverseMap();
        CreateMap<CreateUpdateTunnelStructureDto, TunnelStructure>();

        // Gravity retaining wall maps use plain name matching only.
        CreateMap<GravityRetainingWall, GravityRetainingWallDto>().ReverseMap();
        CreateMap<CreateUpdateGravityRetainingWallDto, GravityRetainingWall>();

        // Side channel surface maps follow the same two-way plus input pattern.
        CreateMap<SideChannelSurface, SideChannelSurfaceDto>().ReverseMap();
        CreateMap<CreateUpdateSideChannelSurfaceDto, SideChannelSurface>();

        // Like the other plain pairs, the exposed penstock maps rely only on name matching. If a
        // member is renamed on one side, copying of that member stops without an error unless the
        // mapper configuration is validated.
        CreateMap<ExposedPenstock, ExposedPenstockDto>().ReverseMap();
        CreateMap<CreateUpdateExposedPenstockDto, ExposedPenstock>();


    }
}

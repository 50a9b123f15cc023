/*
 * Checks five structural calculation services (gravity retaining wall, lined pressure tunnel, beam
 * on elastic foundation, earth-rock dam crest elevation and concrete temperature control) against
 * the hand-worked numbers beside each assertion. Builders produce fixed inputs, and the Cal*
 * helpers run each service's Cal through the shared fixture. The facts compare outputs and
 * pass/fail flags, including a sweep over block length. Jobs repeats the store, reload, recompute,
 * update, save-as and import cycle for each service. Guarded checks the refused and not-found
 * paths, including for penstock and buried pipe, and a last fact repeats the calculations and one
 * save and reload over HTTP.
 */
using System.Globalization;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Http;
using Sylavex.EngineeringService.ConcreteTemperatureSolutions;
using Sylavex.EngineeringService.ConcreteTemperatureSolutions.Dtos;
using Sylavex.EngineeringService.EarthRockDamCrestElevations;
using Sylavex.EngineeringService.EarthRockDamCrestElevations.Dtos;
using Sylavex.EngineeringService.ElasticFoundationBeams;
using Sylavex.EngineeringService.ElasticFoundationBeams.Dtos;
using Sylavex.EngineeringService.GravityRetainingWalls;
using Sylavex.EngineeringService.GravityRetainingWalls.Dtos;
using Sylavex.EngineeringService.PenstockDesigns;
using Sylavex.EngineeringService.PenstockDesigns.Dtos;
using Sylavex.EngineeringService.PipeStructuralDesigns;
using Sylavex.EngineeringService.PipeStructuralDesigns.Dtos;
using Sylavex.EngineeringService.TunnelStructures;
using Sylavex.EngineeringService.TunnelStructures.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Entities;
using Xunit;

namespace Sylavex.EngineeringService.Tests;

[Collection("app")]
public class StructureTests(AppFixture app)
{
    // H = 5, top 1, base 3, γw = 23, γ = 18, φ = 30°, f = 0.6, [σ] = 200 kPa
    private static GravityRetainingWallDto Wall(double q) => new()
    {
        H = 5, TopWidth = 1, BottomWidth = 3, WallUnitWeight = 23, SoilUnitWeight = 18, Phi = 30, Surcharge = q, Friction = 0.6, AllowableBearing = 200,
    };

    // r = 2 m, 0.5 m thick (t = 1.25), p = 0.4 MPa, C25 lining, K = 1.3
    private static TunnelStructureDto Tunnel(double k0) => new()
    {
        InnerRadius = 2, Thickness = 0.5, InternalPressure = 0.4, Ec = 28000, Mu = 0.2, K0 = k0, Ft = 1.43, Fy = 300, K = 1.3,
    };

    // 20 m × 1 m × 0.5 m, E = 2.55e7 kPa, k = 20000 kN/m³, 80 elements; 100 kN at mid-span
    private static ElasticFoundationBeamDto Beam(params EfbLoad[] more) => new()
    {
        Length = 20, Width = 1, Height = 0.5, E = 2.55e7, K = 20000, Segments = 80,
        LoadList = new[] { new EfbLoad { Type = 0, X = 10, Value = 100 } }.Concat(more).ToList(),
    };

    /// <summary>
    /// One wave input serves three level conditions. WindSpeed 15 drives both flood levels and
    /// WindSpeedDesign 22.5 drives the normal level, as the figures in the crest fact show.
    /// </summary>
    private static EarthRockDamCrestElevationDto Dam() => new()
    {
        Grade = 2, NormalLevel = 100, DesignFloodLevel = 101.5, CheckFloodLevel = 102.5,
        Wave = new ErDamWave { WindSpeed = 15, WindSpeedDesign = 22.5, Fetch = 3000, AverageDepth = 20, SlopeM = 3, Roughness = 1, WindAngle = 0, Kp = 2.23 },
    };

    /// <summary>
    /// Each Cal* helper unwraps the Value returned by the service's Cal.
    /// </summary>
    private GravityRetainingWallDto CalWall(GravityRetainingWallDto d) => app.Call<GravityRetainingWallAppService, GravityRetainingWallDto>(s => s.Cal(d).Value);
    private TunnelStructureDto CalTunnel(TunnelStructureDto d) => app.Call<TunnelStructureAppService, TunnelStructureDto>(s => s.Cal(d).Value);
    private ElasticFoundationBeamDto CalBeam(ElasticFoundationBeamDto d) => app.Call<ElasticFoundationBeamAppService, ElasticFoundationBeamDto>(s => s.Cal(d).Value);
    private EarthRockDamCrestElevationDto CalDam(EarthRockDamCrestElevationDto d) => app.Call<EarthRockDamCrestElevationAppService, EarthRockDamCrestElevationDto>(s => s.Cal(d).Value);
    private ConcreteTemperatureSolutionDto CalCts(ConcreteTemperatureSolutionDto d) => app.Call<ConcreteTemperatureSolutionAppService, ConcreteTemperatureSolutionDto>(s => s.Cal(d).Value);
    /// <summary>
    /// Init returns default concrete inputs that have no Id or CalculationID, so the result can be
    /// calculated or saved as a new job.
    /// </summary>
    private Task<ConcreteTemperatureSolutionDto> InitCts() => app.Run<ConcreteTemperatureSolutionAppService, ConcreteTemperatureSolutionDto>(s => s.Init());

    [Fact]
    public void GravityRetainingWall_checks_sliding_overturning_and_base_pressure()
    {
        // Ka = 1/3; Ea = ½·18·25/3 + 10·5/3 = 91.667 at z = (125 + 41.667)/91.667 = 1.81818
        // W = 23·(1·5 + 2·5/2) = 230, Mw = 23·(5·2.5 + 5·4/3) = 440.833
        // Kc = 0.6·230/91.667 = 1.50545, K0 = 440.833/166.667 = 2.645; e = 1.5 - 274.167/230 = 0.30797
        // σ = 230/3·(1 ± 6·0.30797/3) = 123.889 / 29.444
        var r = CalWall(Wall(10));
        // Each output is rounded before the tuple match, except W, which is compared directly.
        Assert.Equal((91.667, 230.0, 1.50545, 2.645, 0.30797, 123.889, 29.444),
            (Math.Round(r.Ea, 3), r.W, Math.Round(r.Kc, 5), Math.Round(r.K0, 3), Math.Round(r.Eccentricity, 5), Math.Round(r.SigmaMax, 3), Math.Round(r.SigmaMin, 3)));
        // All three checks pass at q = 10: Kc 1.505 is above 1.3, K0 2.645 is above 1.6, and σmax
        // 123.889 is under 200 kPa.
        Assert.True(r.FlagSliding && r.FlagOverturning && r.FlagBearing);
        // q = 50: Ea = 158.333, Kc = 0.87158 < 1.3, K0 = 440.833/333.333 = 1.3225 < 1.6, σmax = 235 > 200
        r = CalWall(Wall(50));
        Assert.Equal((0.87158, 1.3225, 235.0), (Math.Round(r.Kc, 5), Math.Round(r.K0, 4), Math.Round(r.SigmaMax, 3)));
        // With || the assertion fails if any single flag is still true, so all three must fail at
        // q = 50.
        Assert.False(r.FlagSliding || r.FlagOverturning || r.FlagBearing);
    }

    [Fact]
    public void TunnelStructure_stiff_rock_keeps_lining_uncracked()
    {
        // K0 = 5000: A = (28000 - 6000)/(28000 + 6000) = 0.647059; σθ = 0.4·(1.5625 + A)/(1.5625 - A) = 0.96546 < 1.43/1.3 = 1.1
        var r = CalTunnel(Tunnel(5000));
        // A = (Ec − (1+μ)K0)/(Ec + (1+μ)K0), with (1+μ)K0 = 1.2·5000 = 6000. The 1.5625 is t² =
        // (2.5/2)², outer over inner radius. SteelArea uses only K, p, r and Fy, so it doesn't
        // change with K0.
        Assert.Equal((0.647059, 0.96546, false), (Math.Round(r.A, 6), Math.Round(r.SigmaTheta, 5), r.FlagCrack));
        // As = 1.3·0.4·2·10⁶/300 = 3466.67 mm²/m
        Assert.Equal(3466.67, Math.Round(r.SteelArea, 2));
        // K0 = 500: A = 27400/28600 = 0.958042, σθ = 1.66797 > 1.1
        r = CalTunnel(Tunnel(500));
        // Softer rock gives (1+μ)K0 = 600, which pushes A toward 1 and the hoop stress past 1.1,
        // so FlagCrack turns true.
        Assert.Equal((1.66797, true), (Math.Round(r.SigmaTheta, 5), r.FlagCrack));
    }

    [Fact]
    public void ElasticFoundationBeam_centre_load_matches_infinite_beam()
    {
        // EI = 2.55e7·0.5³/12 = 265625; λ = (20000/(4·265625))^¼ = 0.370404 (λL = 7.4: long beam)
        // w0 = Pλ/(2kb) = 0.00092601 m, M0 = P/(4λ) = 67.494 kN·m, both at x = 10
        var r = CalBeam(Beam());
        // Spring reactions must sum to the 100 kN applied, which checks vertical equilibrium.
        Assert.Equal(100, r.Reaction.Sum(), 6);
        // Elements are 20/80 = 0.25 m, so index 40 is x = 10 m, under the load. The exact IndexOf
        // works because each maximum is taken from the same array.
        Assert.Equal(40, Array.IndexOf(r.Deflection, r.MaxDeflection));
        Assert.Equal(40, Array.IndexOf(r.Moment, r.MaxMoment));
        // The 1 % and 2 % tolerances allow for the finite 20 m length and the 0.25 m elements
        // against the infinite-beam closed forms.
        Assert.Equal(0.00092601, r.MaxDeflection, 0.00092601 * 0.01);
        Assert.Equal(67.494, r.MaxMoment, 67.494 * 0.02);
        // shear either side of the load ±(P - spring force there)/2; no moment at the free ends
        Assert.Equal((100 - r.Reaction[40]) / 2, r.Shear[39], 6);
        Assert.Equal(-r.Shear[39], r.Shear[40], 6);
        Assert.Equal((0, 0), (Math.Round(r.Moment[0], 6), Math.Round(r.Moment[80], 6)));
        // a partial uniform 10 kN/m over 2.1 m (across element edges) and a moment add 21 kN
        r = CalBeam(Beam(new EfbLoad { Type = 2, X = 1.1, Length = 2.1, Value = 10 }, new EfbLoad { Type = 1, X = 15, Value = 30 }));
        // The distributed load runs from x = 1.1 to 3.2, giving 10·2.1 = 21 kN. The 30 kN·m moment
        // adds no vertical force, so the reactions total 100 + 21.
        Assert.Equal(121, r.Reaction.Sum(), 6);
    }

    [Fact]
    public void EarthRockDam_crest_is_the_highest_condition()
    {
        // W = 15, Hm = 20, D = 3000: a = 0.13·th[0.7·(0.87200)^0.7] = 0.073082, hm = 0.364152 m
        // Tm = 13.9·√(hm/g) = 2.67807 s, Lm = 11.1978 m; W/√(gHm) = 1.07088 → Kw = 1.002835
        // R = 2.23·1.002835·√(hm·Lm)/√10 = 1.428047; e = 3.6e-6·225·3000/(2·9.81·20) = 0.006193
        // check flood: 102.5 + 1.428047 + 0.006193 + 0.5 = 104.43424
        // normal level, W = 22.5: hm = 0.566361, R = 2.287296, e = 0.013933, + 1.0 → 103.30123
        var r = CalDam(Dam());
        // The rows are normal level, design flood and check flood, in that order.
        Assert.Equal(3, r.ErdcerList.Count);
        Assert.Equal((0.364152, 11.1978, 1.428047, 0.006193), (Math.Round(r.ErdcerList[2].WaveHeight, 6), Math.Round(r.ErdcerList[2].WaveLength, 4), Math.Round(r.ErdcerList[2].RunUp, 6), Math.Round(r.ErdcerList[2].WindSetup, 6)));
        // The design flood reuses the W = 15 wave: 101.5 + 1.428047 + 0.006193 + 1.0 = 103.93424.
        // The normal row is lowest despite its stronger wind.
        Assert.Equal((103.30123, 103.93424, 104.43424), (Math.Round(r.ErdcerList[0].CrestElevation, 5), Math.Round(r.ErdcerList[1].CrestElevation, 5), Math.Round(r.ErdcerList[2].CrestElevation, 5)));
        // CrestElevation is the largest of the three rows, here the check flood.
        Assert.Equal(104.43424, r.CrestElevation, 5);
    }

    [Fact]
    public async Task ConcreteTemperature_init_and_cal()
    {
        var d = await InitCts();
        // An empty Id and a null CalculationID show that Init's defaults are an unsaved job.
        Assert.Equal((200.0, 330.0, 30.0, Guid.Empty, (Guid?)null), (d.CementContent, d.HydrationHeat, d.BlockLength, d.Id, d.CalculationID));
        // θ0 = 200·330/(0.97·2400) = 28.3505; Tr = 0.5·θ0 = 14.1753; Tmax = 18 + Tr = 32.1753
        // ΔT = 32.1753 - 12 = 20.1753 ≤ 22 (L = 30 m); inner-outer 17.1753 ≤ 20; Tp,max = 12 + 22 - 14.1753 = 19.8247
        var r = CalCts(d);
        // FlagOk holds because 20.1753 is within the 22 allowed for 30 m and 17.1753 is within 20.
        Assert.Equal((28.3505, 32.1753, 22.0, 17.1753, 19.8247, true),
            (Math.Round(r.AdiabaticRise, 4), Math.Round(r.MaxTemperature, 4), r.AllowableFoundation, Math.Round(r.InnerOuterDifference, 4), Math.Round(r.MaxPlacingTemperature, 4), r.FlagOk));
        // the allowed foundation difference steps at 17, 21, 30 and 40 m: 40 m allows 19 < 20.1753
        foreach (var (l, allowed) in new[] { (17.0, 26.0), (21.0, 24.0), (40.0, 19.0), (41.0, 16.0) })
        {
            // The same dto is reused, so only BlockLength changes and ΔT stays 20.1753. Lengths of
            // 17 and 21 m allow 26 and 24 and pass; 40 and 41 m allow 19 and 16 and fail.
            d.BlockLength = l;
            r = CalCts(d);
            Assert.Equal((allowed, allowed >= 20.1753), (r.AllowableFoundation, r.FlagOk));
        }
    }

    // SaveModelDtoAsync (new, update, save-as), GetByCalculationID, CalById and ImportFromUpload
    [Fact]
    public async Task Stored_jobs_work_for_every_service()
    {
        // Each service gets the full stored-job cycle, with one output compared after CalById.
        await Jobs<GravityRetainingWallAppService, GravityRetainingWallDto, CreateUpdateGravityRetainingWallDto>(CalWall(Wall(10)), x => x.SigmaMax);
        await Jobs<TunnelStructureAppService, TunnelStructureDto, CreateUpdateTunnelStructureDto>(CalTunnel(Tunnel(5000)), x => x.SigmaTheta);
        // CalById recomputes from the stored LoadListStr and WaveStr
        await Jobs<ElasticFoundationBeamAppService, ElasticFoundationBeamDto, CreateUpdateElasticFoundationBeamDto>(CalBeam(Beam()), x => x.MaxMoment);
        await Jobs<EarthRockDamCrestElevationAppService, EarthRockDamCrestElevationDto, CreateUpdateEarthRockDamCrestElevationDto>(CalDam(Dam()), x => x.CrestElevation);
        // Concrete temperature starts from Init's defaults and is calculated before saving.
        await Jobs<ConcreteTemperatureSolutionAppService, ConcreteTemperatureSolutionDto, CreateUpdateConcreteTemperatureSolutionDto>(CalCts(await InitCts()), x => x.MaxPlacingTemperature);
        await Guarded<GravityRetainingWallAppService, GravityRetainingWallDto>();
        await Guarded<TunnelStructureAppService, TunnelStructureDto>();
        await Guarded<ElasticFoundationBeamAppService, ElasticFoundationBeamDto>();
        await Guarded<EarthRockDamCrestElevationAppService, EarthRockDamCrestElevationDto>();
        // Penstock and buried pipe, whose calculations are checked in SluicePipeTests, get their
        // refused and not-found checks here.
        await Guarded<ExposedPenstockAppService, ExposedPenstockDto>();
        await Guarded<PipeStructuralDesignAppService, PipeStructuralDesignDto>();
        // Penstock's GetByCalculationID is also expected to be refused for a random calculation
        // id.
        await app.Refused<ExposedPenstockAppService>(s => s.GetByCalculationID(Guid.NewGuid()));
    }

    // a user without the permissions gets, adds and overwrites nothing; CalById of an unknown id is not found
    private async Task Guarded<TS, TD>() where TD : EntityDto<Guid>, new()
    {
        // Refused gets an untyped Task, since only the refusal matters, not the result.
        await app.Refused<TS>(s => (Task)((dynamic)s).GetAsync(Guid.NewGuid()));
        // Both an empty and a fresh random Id are tried for the save.
        foreach (var id in new[] { Guid.Empty, Guid.NewGuid() })
            await app.Refused<TS>(s => (Task)((dynamic)s).SaveModelDtoAsync(new TD { Id = id }, false));
        // For an id that was never saved, CalById throws EntityNotFoundException here, unlike
        // WaterHammer's null result in SluicePipeTests.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => app.Run<TS, TD>(s => (Task<TD>)((dynamic)s).CalById(Guid.NewGuid())));
    }

    /// <summary>
    /// Runs the same cycle as the Jobs helper in SluicePipeTests, plus a check on the copy's scheme
    /// name. The untyped service's methods are reached by name through dynamic.
    /// </summary>
    private async Task Jobs<TS, TD, TC>(TD dto, Func<TD, double> result) where TD : EntityDto<Guid>
    {
        var saved = await app.Run<TS, TD>(s => (Task<TD>)((dynamic)s).SaveModelDtoAsync(dto, false));
        Guid calId = ((dynamic)saved).CalculationID;
        var got = await app.Run<TS, TD>(s => (Task<TD>)((dynamic)s).GetByCalculationID(calId));
        Assert.Equal(saved.Id, got.Id);
        Assert.Equal(result(dto), result(await app.Run<TS, TD>(s => (Task<TD>)((dynamic)s).CalById(saved.Id))));
        var updated = await app.Run<TS, TD>(s => (Task<TD>)((dynamic)s).SaveModelDtoAsync(got, false));
        Assert.Equal((saved.Id, calId), (updated.Id, (Guid)((dynamic)updated).CalculationID));
        var copy = await app.Run<TS, TD>(s => (Task<TD>)((dynamic)s).SaveModelDtoAsync(got, true));
        Assert.NotEqual(saved.Id, copy.Id);
        Assert.NotEqual(calId, (Guid)((dynamic)copy).CalculationID);
        // Save-as appends the suffix shown to the scheme name.
        Assert.EndsWith("-副本", (string)((dynamic)copy).Calculation.SchemeName);
        // import: a tab-separated file of the scalar inputs
        var inputs = typeof(TC).GetProperties().Where(p => p.Name != "CalculationID" && p.PropertyType.IsValueType).Select(p => typeof(TD).GetProperty(p.Name)).ToList();
        // Invariant culture writes '.' as the decimal separator, so the import reads the same text
        // whatever the host culture.
        var text = string.Join('\t', inputs.Select(p => p.Name)) + "\n" + string.Join('\t', inputs.Select(p => Convert.ToString(p.GetValue(dto), CultureInfo.InvariantCulture)));
        var name = typeof(TD).Name.Replace("Dto", "");
        var imported = app.Call<TS, TD>(s => (TD)((dynamic)s).ImportFromUpload(new List<IFormFile> { AppFixture.File(name + ".txt", text) }));
        // Each scalar input must come back exactly as written.
        foreach (var p in inputs) Assert.Equal(p.GetValue(dto), p.GetValue(imported));
    }

    [Fact]
    public async Task Jobs_answer_over_http()
    {
        using var client = app.CreateClient();
        Assert.Equal(123.889, Math.Round((await Post("gravity-retaining-wall/cal", Wall(10))).SigmaMax, 3));
        Assert.Equal(0.96546, Math.Round((await Post("tunnel-structure/cal", Tunnel(5000))).SigmaTheta, 5));
        Assert.Equal(100, (await Post("elastic-foundation-beam/cal", Beam())).Reaction.Sum(), 6);
        Assert.Equal(104.43424, Math.Round((await Post("earth-rock-dam-crest-elevation/cal", Dam())).CrestElevation, 5));
        // Init is posted with a null body, so the type argument is given explicitly because null
        // can't infer T.
        var init = await Post<ConcreteTemperatureSolutionDto>("concrete-temperature-solution/init", null);
        Assert.True((await Post("concrete-temperature-solution/cal", init)).FlagOk);
        // save-model-dto is the route of SaveModelDtoAsync. The reply carries the new
        // CalculationID used as the calId query below.
        var saved = await Post("earth-rock-dam-crest-elevation/save-model-dto", Dam());
        var got = await client.GetFromJsonAsync<EarthRockDamCrestElevationDto>($"api/app/earth-rock-dam-crest-elevation/by-calculation-id?calId={saved.CalculationID}");
        // The nested Wave comes back from storage intact, e.g. WindSpeedDesign 22.5.
        Assert.Equal(22.5, got.Wave.WindSpeedDesign);

        async Task<T> Post<T>(string route, T dto)
        {
            // Here the route includes the method segment, unlike the helper in SluicePipeTests,
            // which always appends /cal.
            var res = await client.PostAsJsonAsync($"api/app/{route}", dto);
            res.EnsureSuccessStatusCode();
            return await res.Content.ReadFromJsonAsync<T>();
        }
    }
}

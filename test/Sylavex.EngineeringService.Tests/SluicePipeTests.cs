/*
 * Checks five hydraulic and pipe calculation services (sluice discharge, sluice seepage, water
 * hammer, exposed penstock and buried pipe structure) against the hand-worked figures in the
 * comments beside each assertion. Builders create fixed input cases. The Cal* helpers run each
 * service's Cal through the shared app fixture and unwrap its Value, and the facts compare outputs
 * and pass/fail flags. The generic Jobs helper then takes every service through save, reload,
 * recompute, update, save-as and tab-separated import. A last fact posts the same inputs over
 * HTTP.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Http;
using Sylavex.EngineeringService.PenstockDesigns;
using Sylavex.EngineeringService.PenstockDesigns.Dtos;
using Sylavex.EngineeringService.PipeStructuralDesigns;
using Sylavex.EngineeringService.PipeStructuralDesigns.Dtos;
using Sylavex.EngineeringService.SluiceHydraulics;
using Sylavex.EngineeringService.SluiceHydraulics.Dtos;
using Sylavex.EngineeringService.SluiceSeepages;
using Sylavex.EngineeringService.SluiceSeepages.Dtos;
using Sylavex.EngineeringService.WaterHammers;
using Sylavex.EngineeringService.WaterHammers.Dtos;
using Volo.Abp.Application.Dtos;
using Xunit;

namespace Sylavex.EngineeringService.Tests;

/// <summary>
/// Putting the class in the xUnit collection "app" means it shares one AppFixture instance with the
/// other classes in that collection, and its facts don't run in parallel with theirs.
/// </summary>
[Collection("app")]
public class SluicePipeTests(AppFixture app)
{
    // 2 holes of 3 m, sill 100, upstream 102 (H = 2), approach 12 m wide at 0.5 m/s
    private static SluiceHydraulicDto Sluice(double downstream = 100.5) => new()
    {
        HoleNum = 2, HoleWidth = 3, BottomElevation = 100, UpstreamLevel = 102, DownstreamLevel = downstream,
        UpstreamWidth = 12, ApproachVelocity = 0.5, DesignDischarge = 25,
    };

    // 600 m steel pipe D = 1 m, δ = 10 mm, E = 206 GPa, H0 = 100 m, v0 given, closure Ts
    private static WaterHammerDto Hammer(double v0, double ts) => new()
    {
        L = 600, D = 1, Thickness = 0.01, E = 2.06e11, H0 = 100, Q0 = Math.PI / 4 * v0, Ts = ts,
    };

    /// <summary>
    /// Head is H0 + DeltaH = 150 + 30 = 180 m. With D = 2 m the radius is 1000 mm, and t and
    /// Corrosion are in millimetres, so the net wall in the hoop stress is t − 2, e.g. 18 mm for t
    /// = 20.
    /// </summary>
    private static ExposedPenstockDto Penstock(double t) => new()
    {
        D = 2, Thickness = t, Corrosion = 2, H0 = 150, DeltaH = 30, Fy = 235, WeldCoefficient = 0.95,
    };

    /// <summary>
    /// D = 2 gives the r = 1 m used in M = q·r²/4 and in the hoop force p·r, and Thickness 0.3 is
    /// the t of the stress rows. TensileStrength 2 leaves the combined 1.5307 under the limit.
    /// </summary>
    private static PipeStructuralDesignDto Pipe() => new()
    {
        D = 2, Thickness = 0.3, CoverDepth = 3, SoilUnitWeight = 18, Cd = 1.2, InternalPressure = 200, TensileStrength = 2,
    };

    /// <summary>
    /// Each Cal* helper runs the named service's Cal synchronously through app.Call and returns the
    /// Value of its result, so the facts work on the DTO itself.
    /// </summary>
    private SluiceHydraulicDto CalSluice(SluiceHydraulicDto d) => app.Call<SluiceHydraulicAppService, SluiceHydraulicDto>(s => s.Cal(d).Value);
    private SluiceSeepageDto CalSeepage(SluiceSeepageDto d) => app.Call<SluiceSeepageAppService, SluiceSeepageDto>(s => s.Cal(d).Value);
    private WaterHammerDto CalHammer(WaterHammerDto d) => app.Call<WaterHammerAppService, WaterHammerDto>(s => s.Cal(d).Value);
    private ExposedPenstockDto CalPenstock(ExposedPenstockDto d) => app.Call<ExposedPenstockAppService, ExposedPenstockDto>(s => s.Cal(d).Value);
    private PipeStructuralDesignDto CalPipe(PipeStructuralDesignDto d) => app.Call<PipeStructuralDesignAppService, PipeStructuralDesignDto>(s => s.Cal(d).Value);

    [Fact]
    public void SluiceHydraulic_cal_gives_weir_and_hole_flow()
    {
        // Default downstream 100.5 puts hs = 0.5 m over the sill, which is the hs/H0 ≈ 0.25 that
        // keeps σ at 1.
        var r = CalSluice(Sluice());
        // H0 = 2 + 0.5²/19.62 = 2.012742; ε = 1 - 0.171·0.75·0.25^0.25 = 0.909314; hs/H0 = 0.25 → σ = 1
        Assert.Equal(2.012742, r.H0, 6);
        Assert.Equal(0.909314, r.Epsilon, 6);
        Assert.Equal(1, r.Sigma);
        // Q = 0.909314·0.385·2·3·√19.62·2.012742^1.5 = 26.5679 ≥ 25
        Assert.Equal(26.5679, r.Q, 4);
        // FlagOk compares the computed Q with DesignDischarge 25. Here 26.5679 passes, while the
        // submerged case below falls short.
        Assert.True(r.FlagOk);
        // μ = 0.60 - 0.176·1/2 = 0.512; QHole = 0.512·1·1·3·√(19.62·2.012742) = 9.6524
        Assert.Equal(9.6524, r.QHole, 4);
    }

    [Fact]
    public void SluiceHydraulic_submerged_weir_is_reduced()
    {
        // no approach velocity: H0 = 2, hs = 1.8, hs/H0 = 0.9 → σ = 2.31·0.9·0.1^0.4 = 0.827665
        var d = Sluice(101.8);
        // Zero approach velocity removes the v²/2g term, so H0 equals the 2 m head exactly and the
        // submergence ratio is 1.8/2 = 0.9.
        d.ApproachVelocity = 0;
        var r = CalSluice(d);
        Assert.Equal(0.827665, r.Sigma, 6);
        // Q = 0.827665·0.909314·0.385·6·√19.62·2^1.5 = 21.7808 < 25
        Assert.Equal(21.7808, r.Q, 4);
        Assert.False(r.FlagOk);
    }

    [Fact]
    public void SluiceSeepage_cal_flags_a_short_floor()
    {
        // ΔH = 10 - 4 = 6, required C·ΔH = 3·6 = 18; Lw = 5 + 30/3 = 15 < 18, J = 6/15 = 0.4
        var d = new SluiceSeepageDto { UpstreamLevel = 10, DownstreamLevel = 4, HorizontalLength = 30, VerticalLength = 5, CreepCoefficient = 3 };
        var r = CalSeepage(d);
        // Plain equality works here because 6/15 rounds to the same double as the literal 0.4. The
        // tuple reports all five values together when one differs.
        Assert.Equal((6.0, 15.0, 18.0, 0.4, false), (r.DeltaH, r.WeightedLength, r.RequiredLength, r.AverageGradient, r.FlagOk));
        // Lh = 45: Lw = 5 + 15 = 20 ≥ 18
        d.HorizontalLength = 45;
        // The same dto is mutated and recalculated, so HorizontalLength is the only input that
        // differs from the failing case.
        Assert.True(CalSeepage(d).FlagOk);
    }

    [Fact]
    public void WaterHammer_cal_slow_closure_last_phase()
    {
        // a = 1425/√(1 + 2.1e9·1/(2.06e11·0.01)) = 1002.771; Tr = 1200/a = 1.19668 < Ts = 10
        // ρ = a·3/(2·9.81·100) = 1.5333 ≥ 1 → last phase; σ = 600·3/(9.81·100·10) = 0.183486
        // ξm = σ/2·(σ + √(σ²+4)) = 0.201090; ΔH = 20.109, Hmax = 120.109
        var r = CalHammer(Hammer(3, 10));
        // Hammer sets Q0 = π/4·v0 on a pipe of area π/4 m², so the velocity the service works with
        // is v0 = 3 m/s, the value used in ρ and σ above.
        Assert.Equal(1002.771, r.WaveSpeed, 3);
        Assert.Equal(1.19668, r.Tr, 5);
        // FlagDirect stays false because the 1.19668 s wave return is shorter than the 10 s
        // closure.
        Assert.False(r.FlagDirect);
        Assert.Equal(0.201090, r.Xi, 6);
        Assert.Equal(120.109, r.HMax, 3);
    }

    [Fact]
    public void WaterHammer_first_phase_and_direct_hammer()
    {
        // v0 = 1.5: ρ = 0.76664 < 1 → ξ1 = 2σ/(1+ρ-σ), σ = 0.091743 → 0.109550
        var r = CalHammer(Hammer(1.5, 10));
        Assert.Equal(0.109550, r.Xi, 6);
        // Ts = 1 ≤ Tr: direct hammer ΔH = a·v0/g = 1002.771·3/9.81 = 306.658
        r = CalHammer(Hammer(3, 1));
        // Ts = 1 s is below Tr = 1.19668 s, so FlagDirect is set and ΔH = a·v0/g no longer
        // involves Ts.
        Assert.True(r.FlagDirect);
        Assert.Equal(306.658, r.DeltaH, 3);
    }

    [Fact]
    public void ExposedPenstock_cal_checks_stress_and_thickness()
    {
        // P = 0.00981·180 = 1.7658 MPa; σθ = 1.7658·1000/(20-2) = 98.1; σx = 49.05; σ = 98.1·√0.75 = 84.957
        // [σ] = 0.55·235 = 129.25; treq = 1.7658·2000/(2·0.95·129.25) + 2 = 16.381; tmin = 2000/800 + 4 = 6.5
        var r = CalPenstock(Penstock(20));
        // Each output is rounded before the tuple match, so small floating-point differences don't
        // fail it. AllowableStress and MinThickness are compared exactly.
        Assert.Equal((1.7658, 98.1, 49.05, 84.957, 129.25, 16.381, 6.5),
            (Math.Round(r.P, 4), Math.Round(r.SigmaTheta, 3), Math.Round(r.SigmaX, 3), Math.Round(r.Sigma, 3), r.AllowableStress, Math.Round(r.RequiredThickness, 3), r.MinThickness));
        // With t = 20 mm, σθ = 98.1 sits under φ[σ] = 0.95·129.25 = 122.79, and the wall is
        // thicker than both 16.381 and 6.5 mm.
        Assert.True(r.FlagOk);
        // 15 mm < 16.381 mm: σθ = 1.7658·1000/13 = 135.8 > φ[σ] = 122.79
        Assert.False(CalPenstock(Penstock(15)).FlagOk);
    }

    [Fact]
    public void PipeStructuralDesign_cal_gives_earth_pressure_and_combined_rows()
    {
        // q = 1.2·18·3 = 64.8 kPa, r = 1: M = q·r²/4 = 16.2, earth thrust -64.8, hoop tension p·r = 200
        // σ = (N/t + 6M/t²)/1000, t = 0.3: earth (-216 + 1080) = 0.864; pressure 666.67 → 0.6667; combined 135.2 → 1.5307
        var r = CalPipe(Pipe());
        // Three rows come back: earth load alone, internal pressure alone, then their sum. The
        // indices below rely on that order.
        Assert.Equal(3, r.PsdrList.Count);
        Assert.Equal((16.2, -64.8, 0.864), (r.PsdrList[0].Moment, r.PsdrList[0].AxialForce, Math.Round(r.PsdrList[0].Stress, 4)));
        Assert.Equal((0.0, 200.0, 0.6667), (r.PsdrList[1].Moment, r.PsdrList[1].AxialForce, Math.Round(r.PsdrList[1].Stress, 4)));
        // The combined row adds the first two: M = 16.2 + 0 and N = −64.8 + 200 = 135.2. Its
        // stress of 1.5307 is the value compared with TensileStrength in the check that follows.
        Assert.Equal((16.2, 135.2, 1.5307), (r.PsdrList[2].Moment, Math.Round(r.PsdrList[2].AxialForce, 4), Math.Round(r.PsdrList[2].Stress, 4)));
        Assert.True(r.FlagOk);
        var d = Pipe();
        d.TensileStrength = 1.5; // 1.5307 > 1.5
        Assert.False(CalPipe(d).FlagOk);
    }

    /// <summary>
    /// For an id that was never saved, WaterHammer's CalById returns null. The structure services
    /// in StructureTests.Guarded throw EntityNotFoundException instead.
    /// </summary>
    [Fact]
    public async Task WaterHammer_calbyid_of_unknown_id_is_null() =>
        Assert.Null(await app.Run<WaterHammerAppService, WaterHammerDto>(s => s.CalById(Guid.NewGuid())));

    // SaveModelDtoAsync (new, update, save-as), GetByCalculationID, CalById and ImportFromUpload of each service
    [Fact]
    public async Task Stored_jobs_work_for_every_service()
    {
        // Each call hands Jobs an already calculated DTO and one output to compare, so the
        // recompute from storage is checked against a known value, e.g. Q = 26.5679 for the
        // sluice.
        await Jobs<SluiceHydraulicAppService, SluiceHydraulicDto, CreateUpdateSluiceHydraulicDto>(CalSluice(Sluice()), x => x.Q);
        await Jobs<SluiceSeepageAppService, SluiceSeepageDto, CreateUpdateSluiceSeepageDto>(
            CalSeepage(new() { UpstreamLevel = 10, DownstreamLevel = 4, HorizontalLength = 30, VerticalLength = 5, CreepCoefficient = 3 }), x => x.WeightedLength);
        await Jobs<WaterHammerAppService, WaterHammerDto, CreateUpdateWaterHammerDto>(CalHammer(Hammer(3, 10)), x => x.HMax);
        await Jobs<ExposedPenstockAppService, ExposedPenstockDto, CreateUpdateExposedPenstockDto>(CalPenstock(Penstock(20)), x => x.Sigma);
        // The pipe is compared on the combined third row, the row that decides its check.
        await Jobs<PipeStructuralDesignAppService, PipeStructuralDesignDto, CreateUpdatePipeStructuralDesignDto>(CalPipe(Pipe()), x => x.PsdrList[2].Stress);
        // These service calls go through app.Refused instead of app.Run: GetAsync of a random id,
        // a save without an Id, and a save with an unknown Id. The Guarded comment in
        // StructureTests reads these as a user without the permissions. Penstock and buried pipe
        // get these checks there.
        await app.Refused<SluiceHydraulicAppService>(s => s.GetAsync(Guid.NewGuid()));
        await app.Refused<SluiceHydraulicAppService>(s => s.SaveModelDtoAsync(Sluice()));
        await app.Refused<SluiceHydraulicAppService>(s => s.SaveModelDtoAsync(new() { Id = Guid.NewGuid() }));
        await app.Refused<SluiceSeepageAppService>(s => s.GetAsync(Guid.NewGuid()));
        await app.Refused<SluiceSeepageAppService>(s => s.SaveModelDtoAsync(new()));
        await app.Refused<SluiceSeepageAppService>(s => s.SaveModelDtoAsync(new() { Id = Guid.NewGuid() }));
        await app.Refused<WaterHammerAppService>(s => s.GetAsync(Guid.NewGuid()));
        await app.Refused<WaterHammerAppService>(s => s.SaveModelDtoAsync(Hammer(3, 10)));
        await app.Refused<WaterHammerAppService>(s => s.SaveModelDtoAsync(new() { Id = Guid.NewGuid() }));
    }

    /// <summary>
    /// TS has no constraint, so the service methods are reached by name through dynamic, and each
    /// Task&lt;TD&gt; is cast back for app.Run to await. TD must be EntityDto&lt;Guid&gt; for the
    /// Id comparisons. CalculationID is read dynamically because that base type lacks it.
    /// </summary>
    private async Task Jobs<TS, TD, TC>(TD dto, Func<TD, double> result) where TD : EntityDto<Guid>
    {
        // The second argument false saves or updates in place, while true further down saves a
        // copy. The dto has no Id yet, so this call creates the row and assigns its CalculationID.
        var saved = await app.Run<TS, TD>(s => (Task<TD>)((dynamic)s).SaveModelDtoAsync(dto, false));
        Guid calId = ((dynamic)saved).CalculationID;
        var got = await app.Run<TS, TD>(s => (Task<TD>)((dynamic)s).GetByCalculationID(calId));
        Assert.Equal(saved.Id, got.Id);
        // CalById reloads the stored inputs and recalculates. The selected output must equal the
        // in-memory Cal result exactly, with no tolerance.
        Assert.Equal(result(dto), result(await app.Run<TS, TD>(s => (Task<TD>)((dynamic)s).CalById(saved.Id))));
        // Saving the reloaded DTO without the copy flag must keep both Id and CalculationID, i.e.
        // it must update rather than add a row.
        var updated = await app.Run<TS, TD>(s => (Task<TD>)((dynamic)s).SaveModelDtoAsync(got, false));
        Assert.Equal((saved.Id, calId), (updated.Id, (Guid)((dynamic)updated).CalculationID));
        // Save-as of the same DTO must yield a new Id and a new CalculationID.
        var copy = await app.Run<TS, TD>(s => (Task<TD>)((dynamic)s).SaveModelDtoAsync(got, true));
        Assert.NotEqual(saved.Id, copy.Id);
        Assert.NotEqual(calId, (Guid)((dynamic)copy).CalculationID);
        // import: a tab-separated file of the inputs
        var inputs = typeof(TC).GetProperties().Where(p => p.Name != "CalculationID").Select(p => typeof(TD).GetProperty(p.Name)).ToList();
        // The text is a header line of names, then one tab-separated row of values. Invariant
        // culture keeps the decimal point as '.', e.g. 2.012742, on any host culture. .NET's
        // shortest round-trip formatting of doubles lets the exact comparison below hold.
        var text = string.Join('\t', inputs.Select(p => p.Name)) + "\n" + string.Join('\t', inputs.Select(p => Convert.ToString(p.GetValue(dto), System.Globalization.CultureInfo.InvariantCulture)));
        // The upload is named after the DTO type without its Dto suffix, e.g. SluiceHydraulic.txt.
        var name = typeof(TD).Name.Replace("Dto", "");
        var imported = app.Call<TS, TD>(s => (TD)((dynamic)s).ImportFromUpload(new List<IFormFile> { AppFixture.File(name + ".txt", text) }));
        // Every input must come back with exactly the value written.
        foreach (var p in inputs) Assert.Equal(p.GetValue(dto), p.GetValue(imported));
    }

    [Fact]
    public async Task Cal_answers_over_http()
    {
        using var client = app.CreateClient();
        Assert.Equal(9.6524, Math.Round((await Post("sluice-hydraulic", Sluice())).QHole, 4));
        Assert.Equal(15.0, (await Post("sluice-seepage", new SluiceSeepageDto { UpstreamLevel = 10, DownstreamLevel = 4, HorizontalLength = 30, VerticalLength = 5, CreepCoefficient = 3 })).WeightedLength);
        Assert.Equal(120.109, Math.Round((await Post("water-hammer", Hammer(3, 10))).HMax, 3));
        Assert.Equal(16.381, Math.Round((await Post("exposed-penstock", Penstock(20))).RequiredThickness, 3));
        // Only the row count is checked over HTTP; the row values are covered by the direct call
        // above.
        Assert.Equal(3, (await Post("pipe-structural-design", Pipe())).PsdrList.Count);

        // The local function is generic, so each response is read back as the same DTO type that
        // was posted.
        async Task<T> Post<T>(string service, T dto)
        {
            // ABP's conventional routes are api/app/, then the service name in kebab case without
            // AppService, then the method. So SluiceHydraulicAppService.Cal is POST
            // api/app/sluice-hydraulic/cal.
            var res = await client.PostAsJsonAsync($"api/app/{service}/cal", dto);
            // EnsureSuccessStatusCode throws on any non-2xx status, so a failed call shows up as
            // an exception rather than as a body that fails to deserialise.
            res.EnsureSuccessStatusCode();
            return await res.Content.ReadFromJsonAsync<T>();
        }
    }
}

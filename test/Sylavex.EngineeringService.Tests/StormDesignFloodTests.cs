/*
 * Exercises the storm design flood service end to end. It covers peak discharges for seven return
 * periods from 24-hour storm statistics and hydrographs routed through a Nash cascade, from the
 * design storm or from posted rainfall. It also covers saving with the nested DesignStormResult, a
 * four-file import, filtered and sorted lists, and list-level writes and deletes. Scheme() builds
 * the one fixed catchment the facts start from, and the Run and Cal helpers fix the service type
 * for the shared app fixture.
 */
using System.Net.Http.Json;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.StormDesignFloods;
using Sylavex.EngineeringService.StormDesignFloods.Dtos;
using Xunit;

namespace Sylavex.EngineeringService.Tests;

[Collection("app")]
public class StormDesignFloodTests(AppFixture app)
{
    // F 10 km², L 8 km, J 0.001; H24 200 mm, Cv 0.4, Cs 1.4; 4 h storm in 1 h steps; Nash n 2, K 1 h
    private static StormDesignFloodDto Scheme() => new()
    {
        Calculation = new CalculationDto { SchemeName = "sdf" },
        F = 10, L = 8, J = 0.001, ReturnPeriod = 100, Duration = 240, TimeStep = 60, PeakRatio = 0.5,
        RunoffCoefficient = 0.8, NashN = 2, NashK = 1,
        DesignStormResult = new DesignStormResultDto { H24Average = 200, Cv24h = 0.4, Kcs24h = 3.5 },
    };

    /// <summary>
    /// Fixes the service type so async facts pass only the call, e.g. Run(s =&gt; s.GetAsync(id)).
    /// </summary>
    private Task<T> Run<T>(Func<StormDesignFloodAppService, Task<T>> call) => app.Run(call);
    /// <summary>
    /// Cal and ForecastCal run synchronously through app.Call and unwrap the Value of their result.
    /// </summary>
    private StormDesignFloodDto Cal(StormDesignFloodDto dto) => app.Call<StormDesignFloodAppService, StormDesignFloodDto>(s => s.Cal(dto).Value);
    private List<StormFloodRountingGraphDto> Forecast(StormDesignFloodDto dto) =>
        app.Call<StormDesignFloodAppService, List<StormFloodRountingGraphDto>>(s => s.ForecastCal(dto).Value);

    [Fact]
    public async Task Cal_over_http_gives_the_seven_design_peaks()
    {
        // Duration 240 and TimeStep 60 make 4 one-hour steps. Kcs24h 3.5 with Cv 0.4 is the Cs =
        // 3.5·0.4 = 1.4 quoted above Scheme.
        var res = await app.CreateClient().PostAsJsonAsync("api/app/storm-design-flood/cal", Scheme());
        res.EnsureSuccessStatusCode();
        var q = (await res.Content.ReadFromJsonAsync<StormDesignFloodDto>()).QmList;
        // QmList holds one row per return period in this ascending order, so index 5 below is the
        // 100-year row.
        Assert.Equal(new[] { 2, 5, 10, 20, 50, 100, 200 }, q.Select(x => x.ReturnPeriod));
        Assert.Equal(2.308, q[5].Kp, 0.005); // P 1 %, Cs 1.4: Φ = 3.27 (P-III table), Kp = 1 + 0.4·3.27
        // H24p divided by the 200 mm mean recovers Kp, so H24p ≈ 2.308·200 = 461.6 mm.
        Assert.Equal(q[5].Kp, q[5].H24p / 200, 0.001);
        Assert.Equal(0.053 * q[5].H24p * 6.91831, q[5].Qm, 0.01); // C2 = 0.053, 10^0.84 = 6.91831
    }

    [Fact]
    public void C1_method_uses_theta_and_no_storm_statistics_leave_no_peaks()
    {
        var dto = Scheme();
        // Switching to the C1 method changes only the peak formula; the same H24p feeds it.
        dto.FlagC1Method = true;
        var q = Cal(dto).QmList[5];
        Assert.Equal(0.07 * q.H24p * 6.91831 / 1.92966, q.Qm, 0.01); // C1 = 0.07; Θ = 8/0.001^(1/3) = 80, 80^0.15 = 1.92966
        // Without storm statistics Cal returns an empty peak list rather than failing.
        dto.DesignStormResult = null;
        Assert.Empty(Cal(dto).QmList);
    }

    [Fact]
    public void ForecastCal_from_design_storm_and_posted_rain_and_refuses_a_zero_step()
    {
        // Western region, 100 years: depth(t) = 3487.962/(t + 16.257)^0.537/167·t mm (t in min)
        static double D(double t) => 3487.962 / Math.Pow(t + 16.257, 0.537) / 167 * t;
        var b = new[] { D(60), D(120) - D(60), D(180) - D(120), D(240) - D(180) }; // largest first
        // Scheme has no RainfallList, so the hyetograph comes from the 100-year design storm in
        // 60-minute steps.
        var g = Forecast(Scheme());
        // Nash n 2, K 1 h: S(x) = 1 − e^−x(1 + x) passes 0.99 at x = 7, so 4 + 7 − 1 = 10 steps
        Assert.Equal(10, g.Count);
        // peak at step round(0.5·4) = 2, then after, before, before
        Assert.Equal(new[] { b[3], b[2], b[0], b[1], 0 }.Select(x => Math.Round(x, 6)), g.Take(5).Select(x => Math.Round(x.Rainfall, 6)));
        // Σ Q·Δt = 0.8·D(240)·F·10³ m³ · S(7) = 1 − 8/e^7 = 0.992705
        Assert.Equal(0.8 * D(240) * 1e4 * 0.992705, g.Sum(x => x.InflowCal) * 3600, 1.0);

        var dto = Scheme();
        // Two posted hourly steps, 10 then 30 mm, take the place of the design storm, so the
        // series starts from the 10 mm step.
        dto.RainfallList = new() { new() { Rainfall = 10 }, new() { Rainfall = 30 } };
        g = Forecast(dto);
        Assert.Equal(8, g.Count); // 2 + 7 − 1
        Assert.Equal(5.8720, g[0].InflowCal, 0.001); // 0.8·10 mm·u0·10/3.6, u0 = S(1) = 1 − 2/e = 0.264241
        // The same mass check, now for the 40 mm posted in total.
        Assert.Equal(0.8 * 40 * 1e4 * 0.992705, g.Sum(x => x.InflowCal) * 3600, 1.0);

        dto.TimeStep = 0; // a step left out is refused, not looped on
        // ParamName names the input property that was rejected.
        Assert.Equal("TimeStep", Assert.Throws<ArgumentException>(() => Forecast(dto)).ParamName);
    }

    [Fact]
    public async Task Save_update_saveas_then_reload_and_CalById()
    {
        // Scheme carries no CalculationID, so saving creates the calculation and returns its id,
        // read with .Value.
        var saved = await Run(s => s.SaveModelDtoAsync(Scheme()));
        var loaded = await Run(s => s.GetByCalculationID(saved.CalculationID.Value));
        // The reload brings back the nested DesignStormResult. CalculationType comes back filled
        // although Scheme never sets it.
        Assert.Equal((200.0, "StormDesignFlood"), (loaded.DesignStormResult.H24Average, loaded.Calculation.CalculationType));
        loaded.F = 20;
        // A plain save of the reloaded DTO updates the original row to F = 20 before it is copied.
        await Run(s => s.SaveModelDtoAsync(loaded));
        // Save-as makes a second calculation. The copy's scheme name gains the suffix checked
        // below and keeps F and the storm statistics.
        var copy = await Run(s => s.SaveModelDtoAsync(loaded, true));
        Assert.NotEqual(saved.CalculationID, copy.CalculationID);
        var copyLoaded = await Run(s => s.GetAsync(copy.Id));
        Assert.Equal(("sdf-副本", 20.0, 200.0), (copyLoaded.Calculation.SchemeName, copyLoaded.F, copyLoaded.DesignStormResult.H24Average));
        // The original row keeps the updated F = 20, separate from the copy.
        Assert.Equal(20, (await Run(s => s.GetAsync(saved.Id))).F);
        var byId = await Run(s => s.CalById(copy.Id));
        // CalById recalculates from the copy's stored inputs. Doubling F from 10 to 20 multiplies
        // the 100-year peak by 2^0.84 ≈ 1.79.
        Assert.Equal(Cal(Scheme()).QmList[5].Qm * Math.Pow(2, 0.84), byId.QmList[5].Qm, 0.01); // Q ∝ F^0.84
        // The same GetAsync(saved.Id) that succeeded through Run is expected to be refused through
        // app.Refused, so the outcome turns on the fixture context, not the id.
        await app.Refused<StormDesignFloodAppService>(s => s.GetAsync(saved.Id));
        await app.Refused<StormDesignFloodAppService>(s => s.SaveModelDtoAsync(Scheme()));
    }

    [Fact]
    public void Import_reads_the_four_files()
    {
        // Each file holds a header row, then tab-separated rows: scalar inputs, storm statistics,
        // a rainfall series and a forecast inflow series.
        var files = new List<Microsoft.AspNetCore.Http.IFormFile>
        {
            AppFixture.File("StormDesignFlood.txt", "F\tReturnPeriod\tRegion\tNashN\n10\t50\tCentral\t2"),
            AppFixture.File("DesignStormResult.txt", "H24Average\tCv24h\tKcs24h\n200\t0.4\t3.5"),
            AppFixture.File("Rainfall.txt", "TimeDouble\tRainfall\n0\t10\n1\t30"),
            AppFixture.File("Forecast.txt", "TimeDouble\tInflowCal\n0\t5\n1\t20\n2\t8"),
        };
        var dto = app.Call<StormDesignFloodAppService, StormDesignFloodDto>(s => s.ImportFromUpload(files));
        // Region is read from its enum name Central. Cv24h comes from the separate
        // DesignStormResult file.
        Assert.Equal((10.0, 50, SzRainfallIntensity.TypeRegion.Central, 0.4), (dto.F, dto.ReturnPeriod, dto.Region, dto.DesignStormResult.Cv24h));
        Assert.Equal(new[] { 10.0, 30 }, dto.RainfallList.Select(x => x.Rainfall));
        // Series rows keep their file order.
        Assert.Equal(new[] { 5.0, 20, 8 }, dto.ForecastList.Select(x => x.InflowCal));
    }

    [Fact]
    public async Task Lists_filter_and_sort()
    {
        var a = await Run(s => s.SaveModelDtoAsync(Scheme()));
        // Filter is a JSON array of id/value pairs. Doubled braces escape the interpolation,
        // giving [{"id":"CalculationID","value":"<guid>"}], which matches only the row just saved.
        var f = new GetInputDto { Filter = $"[{{\"id\":\"CalculationID\",\"value\":\"{a.CalculationID}\"}}]" };
        Assert.Equal(a.Id, Assert.Single((await Run(s => s.GetListAsync(f))).Items).Id);
        // MaxResultCount 1000 widens the page past ABP's default size, so rows saved by other
        // facts are included when checking the descending F order.
        var all = (await Run(s => s.GetListAsync(new GetInputDto { Sorting = "F DESC", MaxResultCount = 1000 }))).Items;
        Assert.Equal(all.Select(x => x.F).OrderDescending(), all.Select(x => x.F));
        Assert.Equal(a.Id, Assert.Single((await Run(s => s.GetListSelectAsync(f))).Items).Id);
        // The table view of the same filtered row reports Scheme's F = 10.
        Assert.Equal(10, Assert.Single((await Run(s => s.GetListTableAsync(f))).Items).F);
        await app.Refused<StormDesignFloodAppService>(s => s.GetListSelectAsync(f));
    }

    [Fact]
    public async Task List_writes_refresh_and_DeleteDesignStormResult()
    {
        // PostList with one item returns that single row with its Id, holding F = 5 and L left at
        // 0.
        var dto = Assert.Single((await Run(s => s.PostList(new() { new() { CalculationID = Guid.NewGuid(), F = 5 } }))).Items);
        dto.F = 6;
        dto.L = 3;
        await app.Refused<StormDesignFloodAppService>(s => s.PostList(new() { new() { F = 5 } }));
        // The local dto now holds F = 6 and L = 3, but nothing is stored until the Run calls
        // below.
        await app.Refused<StormDesignFloodAppService>(s => s.PutList(new() { dto }, "F"));
        await app.Refused<StormDesignFloodAppService>(s => s.DeleteList(new() { dto }));
        // Passing "F" limits the update to that field, so L stays 0 in storage although the dto
        // carries 3.
        await Run(s => s.PutList(new() { dto }, "F"));
        var got = await Run(s => s.GetAsync(dto.Id));
        Assert.Equal((6.0, 0.0), (got.F, got.L)); // only F changed
        // Without a field list every field is written, so L becomes 3.
        await Run(s => s.PutList(new() { dto }));
        Assert.Equal(3, (await Run(s => s.GetAsync(dto.Id))).L);
        Assert.True(await Run(s => s.RefreshAllAsync()));
        await Run(s => s.DeleteList(new() { dto }));
        // After DeleteList, GetAsync returns null for the removed id.
        Assert.Null(await Run(s => s.GetAsync(dto.Id)));

        var saved = await Run(s => s.SaveModelDtoAsync(Scheme()));
        var dsrId = (await Run(s => s.GetAsync(saved.Id))).DesignStormResult.Id;
        // A null id is answered with false.
        Assert.False(await Run(s => s.DeleteDesignStormResult(null)));
        await app.Refused<StormDesignFloodAppService>(s => s.DeleteDesignStormResult(dsrId));
        // Deleting the stored DesignStormResult by its id leaves the flood row reloading with
        // none.
        Assert.True(await Run(s => s.DeleteDesignStormResult(dsrId)));
        Assert.Null((await Run(s => s.GetAsync(saved.Id))).DesignStormResult);
    }
}

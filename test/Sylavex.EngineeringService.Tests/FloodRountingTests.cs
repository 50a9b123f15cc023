using System.Net.Http.Json;
using Microsoft.AspNetCore.Http;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.CurveZavs.Dtos;
using Sylavex.EngineeringService.DischargeCapacitys.Dtos;
using Sylavex.EngineeringService.FloodForecasts;
using Sylavex.EngineeringService.FloodForecasts.Dtos;
using Sylavex.EngineeringService.FloodRountings;
using Sylavex.EngineeringService.FloodRountings.Dtos;
using Sylavex.EngineeringService.StormDesignFloods.Dtos;
using Xunit;

namespace Sylavex.EngineeringService.Tests;

[Collection("app")]
public class FloodRountingTests(AppFixture app)
{
    // 1 km² pool: V = 100·(Z − 100) (10⁴ m³); spillway Q = 50·(Z − 100)^1.5 tabulated per metre; inflow hourly
    private static readonly double[] In = { 0, 100, 300, 500, 300, 150, 50, 0, 0, 0, 0, 0 };
    private static readonly DateTime T0 = new(2023, 6, 1);
    private static List<CurveZavDto> Zv() => Enumerable.Range(0, 11).Select(i => new CurveZavDto { CalculationID = Guid.Empty, Z = 100 + i, V = 100 * i }).ToList();
    private static List<CurveZqDto> Zq() => Enumerable.Range(0, 11).Select(i => new CurveZqDto { CalculationID = Guid.Empty, Z = 100 + i, Q = 50 * Math.Pow(i, 1.5) }).ToList();
    private static FloodRountingDto Scheme() => new()
    {
        Calculation = new CalculationDto { SchemeName = "fr" }, StartLevel = 100, FrZvList = Zv(), FrZqList = Zq(),
        FrHgList = In.Select((q, i) => new FloodRountingHydrographDto { CalculationID = Guid.Empty, Rksj = T0.AddHours(i), Inflow = q }).ToList(),
    };
    private static FloodForecastDto Forecast() => new()
    {
        Calculation = new CalculationDto { SchemeName = "ff" }, F = 10, ReturnPeriod = 100, Duration = 240, TimeStep = 60,
        PeakRatio = 0.5, RunoffCoefficient = 0.8, NashN = 2, NashK = 1, StartLevel = 100, FrZvList = Zv(), FrZqList = Zq(),
    };
    private static string Tsv(string head, IEnumerable<string> rows) => head + "\n" + string.Join("\n", rows);
    private static IFormFile ZvFile() => AppFixture.File("CurveZav.txt", Tsv("Z\tV", Zv().Select(x => $"{x.Z}\t{x.V}")));
    private static IFormFile ZqFile() => AppFixture.File("CurveZq.txt", Tsv("Z\tQ", Zq().Select(x => $"{x.Z}\t{x.Q}")));
    private Task<T> Fr<T>(Func<FloodRountingAppService, Task<T>> call) => app.Run(call);
    private Task<T> Ff<T>(Func<FloodForecastAppService, Task<T>> call) => app.Run(call);
    private FloodRountingDto Cal(FloodRountingDto dto) => app.Call<FloodRountingAppService, FloodRountingDto>(s => s.Cal(dto).Value);

    // Σ((I1 + I2)/2 − (O1 + O2)/2)·Δt against the storage change (V(Z) − V(Z0))·10⁴, Δt = 1 h; levels kept to 1 mm
    private static void StorageBalanceCloses(double[] i, double[] o, double zEnd) =>
        Assert.Equal(100 * (zEnd - 100) * 1e4, Enumerable.Range(1, i.Length - 1).Sum(k => (i[k - 1] + i[k] - o[k - 1] - o[k]) / 2 * 3600), 1000.0);

    [Fact]
    public async Task Cal_over_http_attenuates_and_delays_the_peak()
    {
        var res = await app.CreateClient().PostAsJsonAsync("api/app/flood-rounting/cal", Scheme());
        res.EnsureSuccessStatusCode();
        var dto = await res.Content.ReadFromJsonAsync<FloodRountingDto>();
        var p = dto.FrProcessList;
        // step 1: 10⁴·100·h = (50 − 50·h/2)·3600 → h = 180000/1090000 = 0.165138, O = 50·h = 8.257
        Assert.Equal((100.165, 8.257), (p[1].WaterLevel, p[1].Outflow));
        var top = p.MaxBy(x => x.Outflow);
        Assert.True(top.Outflow < 500 && top.Rksj > T0.AddHours(3));
        Assert.Equal((top.Outflow, p.Max(x => x.WaterLevel)), (dto.FrResult.MaxOutflow, dto.FrResult.MaxWaterLevel));
        Assert.Equal(top.Rksj, dto.FrResult.TimeMaxWaterLevel); // level peaks with the outflow
        StorageBalanceCloses(In, p.Select(x => x.Outflow).ToArray(), p[^1].WaterLevel);
    }

    [Fact]
    public void ForecastCal_routes_a_posted_hydrograph_in_hours()
    {
        var dto = Scheme();
        dto.SfrgList = In.Select((q, i) => new StormFloodRountingGraphDto { TimeDouble = i, InflowCal = q }).ToList();
        var g = app.Call<FloodRountingAppService, List<StormFloodRountingGraphDto>>(s => s.ForecastCal(dto).Value);
        Assert.Equal((100, 0), (g[0].WaterLevelCal, g[0].OutflowCal));
        Assert.Equal(100.165138, g[1].WaterLevelCal, 1e-5); // as in Cal
    }

    [Fact]
    public void InflowSubCal_and_InflowTest_recover_the_inflow()
    {
        var dto = Scheme();
        dto.FrProcessList = Cal(Scheme()).FrProcessList;
        var back = app.Call<FloodRountingAppService, List<FloodRountingDataArrayDto>>(s => s.InflowSubCal(dto).Value);
        Assert.Equal(back[0].Outflow, back[0].Inflow);
        for (var k = 1; k < In.Length; k++)
            Assert.Equal((In[k - 1] + In[k]) / 2, back[k].Inflow, 1.0); // step mean, levels kept to 1 mm
        var files = new List<IFormFile> { ZvFile(), ZqFile(), AppFixture.File("FloodRountingProcess.txt",
            Tsv("Rksj\tOutflow\tWaterLevel", dto.FrProcessList.Select(x => $"{x.Rksj:s}\t{x.Outflow}\t{x.WaterLevel}"))) };
        var fromFiles = app.Call<FloodRountingAppService, List<FloodRountingDataArrayDto>>(s => s.InflowTest(files));
        Assert.Equal(back.Select(x => x.Inflow), fromFiles.Select(x => x.Inflow));
    }

    [Fact]
    public void Import_reads_the_five_files()
    {
        var files = new List<IFormFile> { ZvFile(), ZqFile(), // the scheme's file last: not taken for a list file
            AppFixture.File("FloodRountingHydrograph.txt", "Rksj\tInflow\n2023-06-01 00:00\t10\n2023-06-01 01:00\t20"),
            AppFixture.File("FloodRountingProcess.txt", "Rksj\tOutflow\tWaterLevel\n2023-06-01 00:00\t5\t100.2"), AppFixture.File("FloodRounting.txt", "StartLevel\n101.5") };
        var dto = app.Call<FloodRountingAppService, FloodRountingDto>(s => s.ImportFromUpload(files));
        Assert.Equal((101.5, 11, 11), (dto.StartLevel, dto.FrZvList.Count, dto.FrZqList.Count));
        Assert.Equal(new[] { 10.0, 20 }, dto.FrHgList.Select(x => x.Inflow));
        Assert.Equal(100.2, Assert.Single(dto.FrProcessList).WaterLevel);
    }

    [Fact]
    public async Task Save_and_saveas_keep_all_three_lists_then_CalById()
    {
        var saved = await Fr(s => s.SaveModelDtoAsync(Scheme()));
        var loaded = await Fr(s => s.GetByCalculationID(saved.CalculationID.Value));
        Assert.Equal((11, 11, 12), (loaded.FrZvList.Count, loaded.FrZqList.Count, loaded.FrHgList.Count));
        var copy = await Fr(s => s.SaveModelDtoAsync(loaded, true));
        Assert.NotEqual(saved.CalculationID, copy.CalculationID);
        foreach (var id in new[] { copy.Id, saved.Id }) // the copy shares the curves; nothing doubled
        {
            var d = await Fr(s => s.GetAsync(id));
            Assert.Equal((11, 11, 12), (d.FrZvList.Count, d.FrZqList.Count, d.FrHgList.Count));
        }
        var byId = await Fr(s => s.CalById(copy.Id));
        Assert.Equal(Cal(Scheme()).FrResult.MaxWaterLevel, byId.FrResult.MaxWaterLevel);
        var noHg = Scheme();
        noHg.FrHgList = new();
        Assert.Empty((await Fr(async s => await s.GetAsync((await s.SaveModelDtoAsync(noHg)).Id))).FrHgList);
        await app.Refused<FloodRountingAppService>(s => s.GetAsync(saved.Id));
        await app.Refused<FloodRountingAppService>(s => s.SaveModelDtoAsync(loaded));
        await app.Refused<FloodRountingAppService>(s => s.SaveModelDtoAsync(Scheme()));
    }

    [Fact]
    public void FloodForecast_Cal_routes_the_design_flood()
    {
        var g = app.Call<FloodForecastAppService, FloodForecastDto>(s => s.Cal(Forecast()).Value).SfrgList;
        Assert.Equal(10, g.Count); // 4 storm steps + 7 Nash ordinates − 1
        Assert.Equal(100, g[0].WaterLevelCal);
        Assert.True(g.Max(x => x.OutflowCal) < g.Max(x => x.InflowCal));
        StorageBalanceCloses(g.Select(x => x.InflowCal).ToArray(), g.Select(x => x.OutflowCal).ToArray(), g[^1].WaterLevelCal);
    }

    [Fact]
    public async Task FloodForecast_import_save_saveas_reload_and_CalById()
    {
        var files = new List<IFormFile> { AppFixture.File("FloodForecast.txt", "F\tReturnPeriod\tStartLevel\n10\t100\t100"), ZvFile(), ZqFile() };
        var imported = app.Call<FloodForecastAppService, FloodForecastDto>(s => s.importFromUpload(files));
        Assert.Equal((10.0, 100.0, 11, 11), (imported.F, imported.StartLevel, imported.FrZvList.Count, imported.FrZqList.Count));
        var saved = await Ff(s => s.SaveModelDtoAsync(Forecast()));
        var first = await Ff(s => s.GetByCalculationID(saved.CalculationID.Value));
        var copy = await Ff(s => s.SaveModelDtoAsync(first, true));
        var loaded = await Ff(s => s.GetByCalculationID(copy.CalculationID.Value));
        Assert.Equal(("ff-副本", 11, 11), (loaded.Calculation.SchemeName, loaded.FrZvList.Count, loaded.FrZqList.Count));
        var byId = await Ff(s => s.CalById(copy.Id));
        Assert.Equal(10, byId.SfrgList.Count);
    }
}

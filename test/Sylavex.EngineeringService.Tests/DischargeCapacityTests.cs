using System.Net.Http.Json;
using Microsoft.AspNetCore.Http;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.DischargeCapacitys;
using Sylavex.EngineeringService.DischargeCapacitys.Dtos;
using Xunit;

namespace Sylavex.EngineeringService.Tests;

[Collection("app")]
public class DischargeCapacityTests(AppFixture app)
{
    // crest 100, 2 holes × 5 m, m 0.48, ε 0.95, free flow: k = 0.95·0.48·2·5·√19.62 = 20.198278
    private static DischargeCapacityDto Input(double zMax = 103, double zStep = 1) => new()
    {
        Calculation = new CalculationDto { SchemeName = "dc" },
        CrestElevation = 100, HoleNum = 2, HoleWidth = 5, DischargeCoefficient = 0.48,
        ContractionCoefficient = 0.95, SubmergenceCoefficient = 1, ZMax = zMax, ZStep = zStep,
    };

    private DischargeCapacityDto Cal(DischargeCapacityDto dto) =>
        app.Call<DischargeCapacityAppService, DischargeCapacityDto>(s => s.Cal(dto).Value);

    private Task<DischargeCapacityDto> Run(Func<DischargeCapacityAppService, Task<DischargeCapacityDto>> f) =>
        app.Run<DischargeCapacityAppService, DischargeCapacityDto>(f);

    [Fact]
    public async Task Cal_over_http_builds_curve_from_crest_to_ZMax()
    {
        var res = await app.CreateClient().PostAsJsonAsync("api/app/discharge-capacity/cal", Input());
        res.EnsureSuccessStatusCode();
        var dto = await res.Content.ReadFromJsonAsync<DischargeCapacityDto>();
        Assert.Equal(new[] { 100.0, 101, 102, 103 }, dto.CurveZqList.Select(x => x.Z));
        Assert.Equal(104.9533, dto.CurveZqList[3].Q, 3); // 20.198278 · 3^1.5
    }

    [Fact]
    public void ZMax_off_the_step_grid_is_still_the_last_point()
    {
        var zq = Cal(Input(101, 0.4)).CurveZqList;
        Assert.Equal(new[] { 100.0, 100.4, 100.8, 101 }, zq.Select(x => x.Z));
        Assert.Equal(5.1098, zq[1].Q, 3);  // 20.198278 · 0.4^1.5
        Assert.Equal(20.1983, zq[3].Q, 3); // H = 1
    }

    [Fact]
    public async Task Save_resave_saveas_and_reload_keep_one_curve_each()
    {
        var saved = await Run(s => s.SaveModelDtoAsync(Cal(Input())));
        Task<DischargeCapacityDto> Load(Guid? calId) => Run(s => s.GetByCalculationID(calId.Value));
        var loaded = await Load(saved.CalculationID);
        Assert.Equal(4, loaded.CurveZqList.Count);
        Assert.All(loaded.CurveZqList, x => Assert.Equal(loaded.CalculationCurveZqID, x.CalculationID));
        loaded.HoleNum = 3;
        await Run(s => s.SaveModelDtoAsync(loaded));
        var again = await Load(saved.CalculationID);
        Assert.Equal(3, again.HoleNum);
        Assert.Equal(loaded.CurveZqList.Select(x => x.Id), again.CurveZqList.Select(x => x.Id)); // replaced, not doubled
        var (calId, curveId) = (again.CalculationID, again.CalculationCurveZqID);
        var copy = await Run(s => s.SaveModelDtoAsync(again, true));
        Assert.NotEqual(calId, copy.CalculationID);
        var copyLoaded = await Load(copy.CalculationID);
        Assert.NotEqual(curveId, copyLoaded.CalculationCurveZqID);
        Assert.Equal(4, copyLoaded.CurveZqList.Count);
        Assert.Equal(4, (await Load(saved.CalculationID)).CurveZqList.Count);
        var byId = await Run(s => s.CalById(copy.Id));
        Assert.Equal(157.4300, byId.CurveZqList[3].Q, 3); // 3 holes: 1.5 · 104.9533
        copy.CurveZqList = Cal(Input(102)).CurveZqList; // new points, as imported: they replace the stored ones
        await Run(s => s.SaveModelDtoAsync(copy));
        Assert.Equal(3, (await Load(copy.CalculationID)).CurveZqList.Count);
        var empty = Input();
        empty.CurveZqList = [];
        Assert.NotEqual(Guid.Empty, (await Run(s => s.SaveModelDtoAsync(empty))).Id);
        await app.Refused<DischargeCapacityAppService>(s => s.GetAsync(saved.Id));
        await app.Refused<DischargeCapacityAppService>(s => s.SaveModelDtoAsync(Input()));
        await app.Refused<DischargeCapacityAppService>(s => s.SaveModelDtoAsync(copy));
    }

    [Fact]
    public void Import_reads_scheme_and_curve_files()
    {
        List<IFormFile> files =
        [
            AppFixture.File("DischargeCapacity.txt", "CrestElevation\tHoleNum\tHoleWidth\tZMax\tZStep\n100\t2\t5\t103\t0.5"),
            AppFixture.File("CurveZq.txt", "Z\tQ\n100\t0\n101\t20.2"),
        ];
        var dto = app.Call<DischargeCapacityAppService, DischargeCapacityDto>(s => s.ImportFromUpload(files));
        Assert.Equal((100, 2, 0.5), (dto.CrestElevation, dto.HoleNum, dto.ZStep));
        Assert.Equal(new[] { 0, 20.2 }, dto.CurveZqList.Select(x => x.Q));
    }
}

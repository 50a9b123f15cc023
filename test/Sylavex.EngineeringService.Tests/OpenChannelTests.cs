using System.Net.Http.Json;
using Microsoft.AspNetCore.Http;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.SideChannelSurfaces;
using Sylavex.EngineeringService.SideChannelSurfaces.Dtos;
using Sylavex.EngineeringService.SteadyUniformFlows;
using Sylavex.EngineeringService.SteadyUniformFlows.Dtos;
using Sylavex.EngineeringService.WaterSurfaceProfiles;
using Sylavex.EngineeringService.WaterSurfaceProfiles.Dtos;
using Xunit;

namespace Sylavex.EngineeringService.Tests;

[Collection("app")]
public class OpenChannelTests(AppFixture app)
{
    private static double R4(double x) => Math.Round(x, 4);
    private static List<IFormFile> Files(params (string Name, string Text)[] f) => f.Select(x => AppFixture.File(x.Name + ".txt", x.Text)).ToList();
    private static SideChannelSurfaceDto Side() => new() { Q = 200, Length = 100, BottomWidth = 10, SideSlope = 0.5, Roughness = 0.015, Slope = 0.01, EndBedElevation = 100, Segments = 10 };

    // reach 0–10 km, bed 100 − 0.0005·mileage, points every 500 m; type 1 (b 20, m 2, n 0.03) from 0, type 2 (b 15, m 1.5, n 0.025, ξ 0.1)
    // from 6 km; Q 100 from 0, 120 from 4 km; known levels 102.0 at 2 km and 100.0 at the end (depth 5 > normal 3.519: backwater)
    private static readonly string[] WspText =
    {
        "DmTypeNumber\tBottomWidth\tSideSlope\tRoughness\n1\t20\t2\t0.03\n2\t15\t1.5\t0.025",
        "Mileage\tBedElevation\n" + string.Join("\n", Enumerable.Range(0, 21).Select(i => $"{i * 500}\t{100 - i * 0.25}")),
        "Mileage\tDmTypeNumber\tLocalLossCoefficient\n0\t1\t0\n6000\t2\t0.1",
        "Mileage\tWaterLevel\n2000\t102\n10000\t100",
        "Mileage\tDischarge\n0\t100\n4000\t120",
    };
    private List<IFormFile> WspFiles() => Files(("WaterSurfaceProfile", "Id\n" + Guid.Empty), ("RiverSectionDesign", WspText[0]),
        ("LongitudinalProfileDesign", WspText[1]), ("HorizontalSectionLayout", WspText[2]), ("WaterSurfaceCondition", WspText[3]), ("FloodRountingCondition", WspText[4]));
    private WaterSurfaceProfileDto ImportWsp() => app.Call<WaterSurfaceProfileAppService, WaterSurfaceProfileDto>(s => s.ImportFromUpload(WspFiles()));

    [Fact]
    public async Task SteadyUniformFlow_normal_and_critical_depth_and_stored_jobs()
    {
        var dto = app.Call<SteadyUniformFlowAppService, SteadyUniformFlowDto>(s => s.ImportFromUpload(Files(("SteadyUniformFlow", "Q\tB\tM\tN\tI\n20\t5\t1.5\t0.025\t0.0005"))));
        dto = app.Call<SteadyUniformFlowAppService, SteadyUniformFlowDto>(s => s.Cal(dto).Value);
        // H0 2.1688: A = (5 + 1.5·2.1688)·2.1688 = 17.8996, X = 5 + 2·2.1688·√3.25 = 12.8197, R = 1.3963,
        // Manning 17.8996·1.3963^(2/3)·√0.0005/0.025 = 20.00 = Q, V = 20/17.8996 = 1.1173
        Assert.Equal((2.1688, 17.8996, 12.8197, 1.3963, 1.1173), (R4(dto.H0), R4(dto.A), R4(dto.X), R4(dto.R), R4(dto.V)));
        // Hc 1.0531: A = 6.9291, top 8.1593, A³/top = 40.77 = 20²/9.81; Fr = 1.1173/√(9.81·17.8996/11.5064) = 0.2860
        Assert.Equal((1.0531, 0.2860), (R4(dto.Hc), R4(dto.Fr)));

        dto.Calculation = new CalculationDto { SchemeName = "suf" };
        var saved = await app.Run<SteadyUniformFlowAppService, SteadyUniformFlowDto>(s => s.SaveModelDtoAsync(dto));
        var (id, calId) = (saved.Id, saved.CalculationID.Value);
        var copy = await app.Run<SteadyUniformFlowAppService, SteadyUniformFlowDto>(s => s.SaveModelDtoAsync(saved, true));
        Assert.NotEqual((id, calId), (copy.Id, copy.CalculationID.Value));
        var loaded = await app.Run<SteadyUniformFlowAppService, SteadyUniformFlowDto>(s => s.GetByCalculationID(copy.CalculationID.Value));
        Assert.Equal((copy.Id, "suf-副本", 2.1688), (loaded.Id, loaded.Calculation.SchemeName, R4(loaded.H0)));
        Assert.Equal(id, (await app.Run<SteadyUniformFlowAppService, SteadyUniformFlowDto>(s => s.GetByCalculationID(calId))).Id);
        Assert.Equal(1.0531, R4((await app.Run<SteadyUniformFlowAppService, SteadyUniformFlowDto>(s => s.CalById(id))).Hc));
        await app.Refused<SteadyUniformFlowAppService>(s => s.GetAsync(id));
        await app.Refused<SteadyUniformFlowAppService>(s => s.SaveModelDtoAsync(new()));
        await app.Refused<SteadyUniformFlowAppService>(s => s.SaveModelDtoAsync(loaded));
    }

    [Fact]
    public async Task SideChannel_starts_critical_and_rises_upstream_and_stored_jobs()
    {
        var d = app.Call<SideChannelSurfaceAppService, SideChannelSurfaceDto>(s => s.Cal(Side()).Value);
        Assert.Equal(new[] { 0.0, 20, 40, 60, 80, 100, 120, 140, 160, 180, 200 }, d.Qx); // Q·x/L
        // end: hc 3.2518, A = (10 + 0.5·3.2518)·3.2518 = 37.805, top 13.252, A³/top = 4077.5 = 200²/9.81
        Assert.Equal((3.2518, 103.2518), (R4(d.Depth[10]), R4(d.WaterLevel[10])));
        Assert.All(Enumerable.Range(0, 10), j => Assert.True(d.WaterLevel[j] > d.WaterLevel[j + 1]));
        // first reach from x = 0 (Q1 = 0, v1 = 0): Δy = v2²/g + Sf2·Δx/2; v2 0.3577 → 0.013043, Sf2 7.4e-6 → 0.000037
        Assert.Equal(0.0, d.Velocity[0]);
        Assert.Equal(0.01308, d.WaterLevel[0] - d.WaterLevel[1], 5);
        Assert.Equal(d.WaterLevel[0], d.UpstreamWaterLevel);

        var text = "Q\tLength\tBottomWidth\tSideSlope\tRoughness\tSlope\tEndBedElevation\tSegments\n200\t100\t10\t0.5\t0.015\t0.01\t100\t10";
        var dto = app.Call<SideChannelSurfaceAppService, SideChannelSurfaceDto>(s => s.ImportFromUpload(Files(("SideChannelSurface", text))));
        Assert.Equal((200, 10), (dto.Q, dto.Segments));
        var saved = await app.Run<SideChannelSurfaceAppService, SideChannelSurfaceDto>(s => s.SaveModelDtoAsync(dto));
        var (id, calId) = (saved.Id, saved.CalculationID.Value);
        var copy = await app.Run<SideChannelSurfaceAppService, SideChannelSurfaceDto>(s => s.SaveModelDtoAsync(saved, true));
        Assert.NotEqual(calId, copy.CalculationID.Value);
        Assert.Equal(copy.Id, (await app.Run<SideChannelSurfaceAppService, SideChannelSurfaceDto>(s => s.GetByCalculationID(copy.CalculationID.Value))).Id);
        var byId = await app.Run<SideChannelSurfaceAppService, SideChannelSurfaceDto>(s => s.CalById(id));
        Assert.Equal(d.UpstreamWaterLevel, byId.UpstreamWaterLevel);
        await app.Refused<SideChannelSurfaceAppService>(s => s.GetAsync(id));
        await app.Refused<SideChannelSurfaceAppService>(s => s.SaveModelDtoAsync(Side()));
        await app.Refused<SideChannelSurfaceAppService>(s => s.SaveModelDtoAsync(copy));
    }

    // friction slope n²v²/R^(4/3) of a trapezoid
    private static double J(double b, double m, double n, double v, double h) =>
        n * n * v * v / Math.Pow((b + m * h) * h / (b + 2 * h * Math.Sqrt(1 + m * m)), 4.0 / 3);

    [Fact]
    public void WaterSurfaceProfile_backwater_with_section_and_discharge_changes()
    {
        var r = app.Call<WaterSurfaceProfileAppService, WaterSurfaceProfileDto>(s => s.Cal(ImportWsp()).Value).WscdaList;
        Assert.Equal(21, r.Count);
        Assert.Equal((10000, 5.0, 100.0), (r[20].Mileage, R4(r[20].Depth), r[20].WaterLevel));
        // section type and discharge of the last row at or above a point: 3500 type 1/100, 4000 type 1/120, 6000 type 2/120
        Assert.Equal(100 / ((20 + 2 * r[7].Depth) * r[7].Depth), r[7].Velocity, 9);
        Assert.Equal(120 / ((20 + 2 * r[8].Depth) * r[8].Depth), r[8].Velocity, 9);
        Assert.Equal(120 / ((15 + 1.5 * r[12].Depth) * r[12].Depth), r[12].Velocity, 9);
        // backwater: depth falls upstream and stays above normal depth (type 1, Q 100: 2.962), ending close to it
        Assert.All(Enumerable.Range(0, 20), i => Assert.True(r[i].Depth < r[i + 1].Depth && r[i].Depth > 2.962));
        Assert.True(r[0].Depth < 2.962 + 0.1);
        // step 9500 → 10000 (type 2, ξ 0.1): Z1 + v1²/2g = Z2 + v2²/2g + Δs·(J1 + J2)/2 + ξ·|v1² − v2²|/2g
        double v1 = r[19].Velocity, v2 = r[20].Velocity;
        Assert.Equal(r[19].WaterLevel + v1 * v1 / 19.62, r[20].WaterLevel + v2 * v2 / 19.62
            + 500 * (J(15, 1.5, 0.025, v1, r[19].Depth) + J(15, 1.5, 0.025, v2, r[20].Depth)) / 2 + 0.1 * Math.Abs(v1 * v1 - v2 * v2) / 19.62, 8);
        // step 5500 (type 1) → 6000 (type 2): each side with its own n and section
        v1 = r[11].Velocity; v2 = r[12].Velocity;
        Assert.Equal(r[11].WaterLevel + v1 * v1 / 19.62, r[12].WaterLevel + v2 * v2 / 19.62
            + 500 * (J(20, 2, 0.03, v1, r[11].Depth) + J(15, 1.5, 0.025, v2, r[12].Depth)) / 2 + 0.1 * Math.Abs(v1 * v1 - v2 * v2) / 19.62, 8);
    }

    [Fact]
    public void WaterSurfaceProfile_known_levels_get_their_differences()
    {
        var dto = ImportWsp();
        dto.WscList.Insert(1, new WaterSurfaceConditionDto { Mileage = 2250, WaterLevel = 102 }); // between two points
        var res = app.Call<WaterSurfaceProfileAppService, WaterSurfaceProfileDto>(s => s.Cal(dto).Value);
        var (r, c) = (res.WscdaList, res.WscrList);
        Assert.Equal(new[] { 2000.0, 2250, 10000 }, c.Select(x => x.Mileage));
        Assert.Equal(r[4].WaterLevel, c[0].ComputedLevel);
        Assert.Equal((r[4].WaterLevel + r[5].WaterLevel) / 2, c[1].ComputedLevel, 9); // linear between 2000 and 2500
        Assert.All(c, x => Assert.Equal(x.ComputedLevel - x.KnownLevel, x.Difference, 9));
        Assert.Equal(0, c[2].Difference, 9); // the start level
    }

    [Fact]
    public async Task WaterSurfaceProfile_stored_jobs_keep_the_five_lists()
    {
        var dto = app.Call<WaterSurfaceProfileAppService, WaterSurfaceProfileDto>(s => s.Cal(ImportWsp()).Value);
        var h9500 = dto.WscdaList[19].Depth;
        dto.Calculation = new CalculationDto { SchemeName = "wsp" };
        var saved = await app.Run<WaterSurfaceProfileAppService, WaterSurfaceProfileDto>(s => s.SaveModelDtoAsync(dto));
        var (id, calId) = (saved.Id, saved.CalculationID.Value);
        var copy = await app.Run<WaterSurfaceProfileAppService, WaterSurfaceProfileDto>(s => s.SaveModelDtoAsync(saved, true));
        Assert.NotEqual(calId, copy.CalculationID.Value);
        var fresh = ImportWsp(); // re-imported lists replace the stored rows
        (copy.RsdList, copy.LpdList, copy.HslList, copy.WscList, copy.FrcList) = (fresh.RsdList, fresh.LpdList, fresh.HslList, fresh.WscList, fresh.FrcList);
        await app.Run<WaterSurfaceProfileAppService, WaterSurfaceProfileDto>(s => s.SaveModelDtoAsync(copy));
        foreach (var c in new[] { calId, copy.CalculationID.Value })
        {
            var l = await app.Run<WaterSurfaceProfileAppService, WaterSurfaceProfileDto>(s => s.GetByCalculationID(c));
            Assert.Equal((2, 21, 2, 2, 2), (l.RsdList.Count, l.LpdList.Count, l.HslList.Count, l.WscList.Count, l.FrcList.Count));
            Assert.Equal(l.CalculationLongitudinalProfileDesignID, l.LpdList[0].CalculationID);
            Assert.Equal(new[] { 0.0, 4000 }, l.FrcList.Select(x => x.Mileage));
        }
        var byId = await app.Run<WaterSurfaceProfileAppService, WaterSurfaceProfileDto>(s => s.CalById(id));
        Assert.Equal(h9500, byId.WscdaList[19].Depth);
        await app.Refused<WaterSurfaceProfileAppService>(s => s.GetAsync(id));
        await app.Refused<WaterSurfaceProfileAppService>(s => s.SaveModelDtoAsync(ImportWsp()));
        await app.Refused<WaterSurfaceProfileAppService>(s => s.SaveModelDtoAsync(copy));
    }

    [Fact]
    public async Task Cal_answers_over_http()
    {
        using var client = app.CreateClient();
        Assert.Equal(2.1688, R4((await Post("steady-uniform-flow", new SteadyUniformFlowDto { Q = 20, B = 5, M = 1.5, N = 0.025, I = 0.0005 })).H0));
        Assert.Equal(3.2518, R4((await Post("side-channel-surface", Side())).Depth[10]));
        Assert.Equal(21, (await Post("water-surface-profile", ImportWsp())).WscdaList.Count);

        async Task<T> Post<T>(string service, T dto)
        {
            var res = await client.PostAsJsonAsync($"api/app/{service}/cal", dto);
            res.EnsureSuccessStatusCode();
            return await res.Content.ReadFromJsonAsync<T>();
        }
    }
}

/*
 * Tests the Xinanjiang-style rainfall–runoff service end to end. Over HTTP, the init endpoint's
 * answer is checked and fed back into the cal endpoint. Through the service, schemes are saved,
 * reloaded, recomputed and copied. Batch deletion of rainfall rows is checked, and the model is
 * driven directly with one unit so that hand-derived Q values can be checked. All tests share the
 * fixture's application and database.
 */
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.XajModels;
using Sylavex.EngineeringService.XajModels.Dtos;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Sylavex.EngineeringService.Tests;

/// <summary>
/// Every test in the "app" collection shares one AppFixture, and xUnit does not run them in
/// parallel, so rows stored by one test stay visible to the next.
/// </summary>
[Collection("app")]
public class XajModelTests(AppFixture app)
{
    /// <summary>
    /// Casts each element of a JSON array node to double; the node must be an array.
    /// </summary>
    private static double[] Doubles(JsonNode n) => n.AsArray().Select(x => (double)x).ToArray();

    [Fact]
    public async Task InitAsync_over_http_runs_the_sample_and_Cal_of_its_answer_gives_the_same_Q()
    {
        var client = app.CreateClient();
        // Init takes no body; its whole JSON answer is reused below as the request body for cal.
        var res = await client.PostAsync("api/app/xaj-model/init", null);
        res.EnsureSuccessStatusCode();
        var json = await res.Content.ReadAsStringAsync();
        var dto = JsonNode.Parse(json);
        var q = Doubles(dto["q"]);
        var pw = dto["pw"].AsArray().Select(Doubles).ToArray();
        var area = Doubles(dto["areaArr"]);
        Assert.Equal(30, q.Length);
        Assert.Equal(72.5, pw[8][0], 9); // step 8 of Sub0: 0.5·70 + 0.3·85 + 0.2·60
        Assert.All(q, x => Assert.True(x >= 0));
        // runoff volume Σ Q·3.6·Dt (10^3 m3) stays below the rain Σ PW·A (mm·km2 = 10^3 m3)
        double rain = pw.Sum(row => row.Select((p, i) => p * area[i]).Sum());
        // Q in m3/s times 3.6·24 gives 10^3 m3 per 24-hour step. The total must lie between 5% and
        // 100% of the rain, so both a near-empty run and one that makes water fail.
        Assert.InRange(q.Sum() * 3.6 * 24, 0.05 * rain, rain);
        // Q[9] rounded to three decimals must equal the tenth line of the sample output file,
        // which ties the HTTP result to the stored reference run.
        Assert.Equal(q[9].ToString("F3"), File.ReadAllLines("data/Q.txt")[9]);
        Assert.Equal(48, (double)dto["sfrgList"][2]["timeDouble"]);

        // Posting the unchanged init answer to cal must reproduce Q exactly, not just within a
        // tolerance.
        var cal = await client.PostAsync("api/app/xaj-model/cal", new StringContent(json, Encoding.UTF8, "application/json"));
        cal.EnsureSuccessStatusCode();
        var again = JsonNode.Parse(await cal.Content.ReadAsStringAsync());
        Assert.Equal(q, Doubles(again["q"]));
    }

    // The sample files as rows that carry a CalculationID, as SaveModelDtoAsync expects
    private static XajModelDto Scheme(XajModelDto init)
    {
        // One id is stamped on the parameter and on every row, so all inputs of the scheme belong
        // to one calculation.
        var mark = Guid.NewGuid();
        // Rows of rp and re are the three sub-basins and columns are the stations. Each row sums
        // to 1, and row 0 of rp gives the Sub0 weights checked in the HTTP test.
        double[,] rp = { { 0.5, 0.3, 0.2 }, { 0.2, 0.5, 0.3 }, { 0.1, 0.3, 0.6 } }, re = { { 0.7, 0.3 }, { 0.4, 0.6 }, { 0.2, 0.8 } };
        init.Parameter.CalculationID = mark;
        // Cols returns one list per column j, with one entry per row i. For P[t, j] that is one
        // list per station holding every time step at t·24 hours. For rp it is one list per
        // station holding its rate for Sub0, Sub1 and Sub2.
        List<List<T>> Cols<T>(double[,] m, Func<int, int, T> row) =>
            Enumerable.Range(0, m.GetLength(1)).Select(j => Enumerable.Range(0, m.GetLength(0)).Select(i => row(i, j)).ToList()).ToList();
        return new XajModelDto
        {
            Calculation = new CalculationDto { SchemeName = "xaj" },
            Dt = 24,
            Parameter = init.Parameter,
            RainfallLists = Cols(init.P, (t, j) => new XajRainfallDto { CalculationID = mark, WaterObjectCode = "P" + j, Dt = t * 24, P = init.P[t, j] }),
            EvaporateLists = Cols(init.EM, (t, j) => new XajEvaporateDto { CalculationID = mark, WaterObjectCode = "EM" + j, Dt = t * 24, EM = init.EM[t, j] }),
            Watershed = new XajWatershedDto
            {
                CalculationID = mark, Name = "SampleRiver", Area = 560,
                SubWatershedList = init.AreaArr.Select((a, i) => new XajWatershedDto { Name = "Sub" + i, Area = a }).ToList(),
            },
            BasinPLists = Cols(rp, (i, j) => new XajBasinPAndEDto { CalculationID = mark, BasinName = "Sub" + i, PeWaterObjectCode = "P" + j, Rate = rp[i, j] }),
            BasinEmLists = Cols(re, (i, j) => new XajBasinPAndEDto { CalculationID = mark, BasinName = "Sub" + i, PeWaterObjectCode = "EM" + j, Rate = re[i, j] }),
        };
    }

    /// <summary>
    /// Runs the call on an XajModelAppService obtained through the fixture's Run.
    /// </summary>
    private Task<XajModelDto> Xaj(Func<XajModelAppService, Task<XajModelDto>> call) => app.Run(call);

    [Fact]
    public async Task Saved_and_saved_as_schemes_rebuild_their_inputs_and_compute_the_sample_Q()
    {
        var init = await Xaj(s => s.InitAsync());
        var dto = Scheme(init);
        var saved = await Xaj(s => s.SaveModelDtoAsync(dto));
        var loaded = await Xaj(s => s.GetByCalculationID(saved.CalculationID.Value));
        // Q rebuilt from stored rows may differ from init by rounding only, hence the 1e-9
        // tolerance, while P must come back exactly.
        Assert.Equal(init.Q, loaded.Q, (a, b) => Math.Abs(a - b) < 1e-9);
        Assert.Equal(init.P, loaded.P);
        Assert.Equal(init.Q, (await Xaj(s => s.CalById(saved.Id))).Q, (a, b) => Math.Abs(a - b) < 1e-9);

        (Guid id, Guid? calId, Guid? rainId) = (saved.Id, saved.CalculationID, saved.CalculationXajRainfallID);
        var copy = await Xaj(s => s.SaveModelDtoAsync(dto, true)); // the same DTO, given new ids
        // Saving as a copy gives the scheme, its calculation and its rainfall link new ids.
        Assert.NotEqual(id, copy.Id);
        Assert.NotEqual(calId, copy.CalculationID);
        Assert.NotEqual(rainId, copy.CalculationXajRainfallID);
        Assert.Equal(init.Q, (await Xaj(s => s.GetAsync(copy.Id))).Q, (a, b) => Math.Abs(a - b) < 1e-9);
        // Changing WM before the save shows that the save replaces the stored parameter rather
        // than keeping the old one.
        dto.Parameter.WM = 180;
        await Xaj(s => s.SaveModelDtoAsync(dto)); // the copy saved again with its lists: they replace the stored ones
        var resaved = await Xaj(s => s.GetAsync(copy.Id));
        Assert.Equal(init.P, resaved.P);
        Assert.Equal(180, resaved.Parameter.WM);

        // The init DTO carries no row lists, so CalById has nothing to compute and returns an
        // empty Q.
        var bare = await Xaj(async s => await s.SaveModelDtoAsync(await s.InitAsync())); // stores no inputs
        Assert.Empty((await Xaj(s => s.CalById(bare.Id))).Q);
        // Keeps the watershed and basin rates but drops both station lists; Q must still come back
        // empty instead of failing.
        var dry = Scheme(init);
        (dry.RainfallLists, dry.EvaporateLists) = (null, null);
        Assert.Empty((await Xaj(async s => await s.GetAsync((await s.SaveModelDtoAsync(dry)).Id))).Q);
        await app.Refused<XajModelAppService>(s => s.GetAsync(saved.Id));
        await app.Refused<XajModelAppService>(s => s.SaveModelDtoAsync(saved));
        await app.Refused<XajModelAppService>(s => s.DeleteR());
    }

    [Fact]
    public async Task An_opened_scheme_saves_its_edited_parameters_in_place_and_saves_as_a_copy_of_its_own()
    {
        var saved = await Xaj(async s => await s.SaveModelDtoAsync(Scheme(await s.InitAsync())));
        var opened = await Xaj(s => s.GetAsync(saved.Id));
        opened.Parameter.WM = 180;
        var again = await Xaj(s => s.SaveModelDtoAsync(opened));
        // Saving an opened scheme keeps both its Id and its CalculationID, so it updates in place.
        Assert.Equal((saved.Id, saved.CalculationID), (again.Id, again.CalculationID));
        var reloaded = await Xaj(s => s.GetAsync(saved.Id));
        Assert.Equal(180, reloaded.Parameter.WM);
        Assert.NotEqual(opened.Q, reloaded.Q); // computed with WM 180, not the stored 130

        // The copy gets WM 200 while the original keeps 180, showing that the copy's parameter is
        // stored apart from the original's.
        reloaded.Parameter.WM = 200;
        var copy = await Xaj(s => s.SaveModelDtoAsync(reloaded, true));
        Assert.NotEqual(saved.Id, copy.Id);
        Assert.Equal(200, (await Xaj(s => s.GetAsync(copy.Id))).Parameter.WM);
        Assert.Equal(180, (await Xaj(s => s.GetAsync(saved.Id))).Parameter.WM);
    }

    [Fact]
    public async Task DeleteR_removes_5000_rainfall_rows_a_call_soft_deleted_ones_included()
    {
        Task<int> DeleteR() => app.Run<XajModelAppService, int>(s => s.DeleteR());
        // Rows left by other tests are cleared first, so the counts below depend only on the rows
        // inserted here.
        while (await DeleteR() > 0) { }
        await app.Run<IRepository<XajRainfall>, int>(async r =>
        {
            // Row 0 is soft-deleted, so 5003 rows exist but normal queries see 5002.
            await r.InsertManyAsync(Enumerable.Range(0, 5003).Select(i => new XajRainfall { P = i, IsDeleted = i == 0 }));
            return 0;
        });
        Assert.Equal(3, await DeleteR()); // 5003 counted with the soft-deleted one, 5000 removed
        Assert.Equal(0, await DeleteR());
        // With the ISoftDelete filter disabled the count includes soft-deleted rows, so zero means
        // the soft-deleted row was physically removed as well.
        Assert.Equal(0, await app.Run<IServiceProvider, int>(async sp =>
        {
            using (sp.GetRequiredService<IDataFilter>().Disable<ISoftDelete>())
            {
                return (await sp.GetRequiredService<IRepository<XajRainfall>>().GetQueryableAsync()).Count();
            }
        }));
    }

    // One unit of 86.4 km2 with Dt = 24 h: 1 mm of runoff a step is 86.4/(3.6·24) = 1 m3/s
    private static double[] Run(XajState s, double[] p, double[] em, Action<XajParameter> set = null)
    {
        // KC = 1 makes the evaporation capacity equal EM. CS, CR, KE and XE stay unset, and the
        // first runoff test expects Q to equal the step's own runoff.
        var k = new XajParameter { KC = 1, UM = 20, LM = 60, C = 0.1, WM = 120, B = 0.3, IM = 0.1, SM = 20, EX = 1.5, KG = 0.3, KI = 0.4 };
        // Lets a test override parameters after the defaults are set and before the model runs.
        set?.Invoke(k);
        s.Dt = 24;
        var m = new XajModel
        {
            Parameter = k, AreaArr = new[] { 86.4 }, States = new() { s },
            PW = new double[p.Length, 1], EW = new double[p.Length, 1],
        };
        // PW and EW hold one column for the single unit and one row per step.
        for (int t = 0; t < p.Length; t++)
        {
            m.PW[t, 0] = p[t];
            m.EW[t, 0] = em[t];
        }
        m.Calculate();
        return m.Q;
    }

    [Fact]
    public void Runoff_generation_follows_evaporation_the_storage_curve_and_the_free_water_split()
    {
        // Full tension storage: EU = EP = 2, PE = 10, R = PE, FR = 1; free water S0 = 0, SMM = 50:
        // RS = 10 − 20 + 20·(1 − 10/50)^2.5 = 1.448668, S = 8.551332, RI = 0.4·S = 3.420533, RG = 0.3·S = 2.565400
        // Q = 0.9·(RS + RI + RG) + 0.1·PE (impervious) = 7.691140
        Assert.Equal(7.691140, Run(new XajState { WU = 20, WL = 60, WD = 40 }, [12], [2])[0], 5);
        // Step 1, P 0, EP 10: EU = WU = 5; WL = 30 ≥ C·LM = 6, so EL = 5·30/60 = 2.5 and W = 67.5.
        // Step 2, PE 60: A = 156·(1 − (1 − 67.5/120)^(1/1.3)) = 73.404978,
        // R = 60 − 52.5 + 120·(1 − 133.404978/156)^1.3 = 17.234998, FR = R/60 = 0.287250;
        // PE ≥ SMM: RS = FR·(60 − 20) = 11.489999, S = 20, RI = 0.4·20·FR = 2.298000, RG = 1.723500
        // Q = 0.9·15.511498 + 0.1·60 = 19.960348
        var q = Run(new XajState { WU = 5, WL = 30, WD = 40 }, [0, 60], [10, 0]);
        Assert.Equal(0, q[0], 9);
        Assert.Equal(19.960348, q[1], 5);
    }

    [Fact]
    public void Routing_passes_reservoir_network_lag_and_Muskingum_in_turn()
    {
        // All impervious: 10 mm is 10 m3/s into the surface reservoir. CS = CR = 0.5:
        // QS = 5, 2.5; QR = 2.5, 0.5·2.5 + 0.5·2.5 = 2.5.
        // Muskingum KE 24 h, XE 0.2, Dt 24: C0 = 7.2/31.2, C1 = 16.8/31.2, C2 = 7.2/31.2
        // O1 = C0·2.5 = 0.576923, O2 = C0·2.5 + C1·2.5 + C2·O1 = 2.056213
        var q = Run(new XajState(), [10, 0], [0, 0], k => { k.IM = 1; k.CS = 0.5; k.CR = 0.5; k.KE = 24; k.XE = 0.2; });
        // Inflow and outflow start at zero, so the first Muskingum step keeps only the C0·inflow
        // term: 0.230769·2.5 = 0.576923.
        Assert.Equal(0.576923, q[0], 5);
        Assert.Equal(2.056213, q[1], 5);
    }
}

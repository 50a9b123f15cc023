/*
 * Integration tests that drive the engineering app services through AppFixture.Run, as the admin,
 * as a plain user without permissions, or as a user built in the test, plus a few raw HTTP calls.
 * Tests in the "app" collection share one database, so most tests tag their rows with a random
 * prefix and filter on it. They cover project and calculation CRUD, list filters, visibility by
 * organization, reservoir curves, rainfall and discharge formulas, and upload import.
 * InitProjectTests runs on its own empty fixture so it can watch the seeding happen.
 */
using System.Net;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Sylavex.CommonService.Organizations;
using Sylavex.CommonService.Users;
using Sylavex.EngineeringService.Calculations;
using Sylavex.EngineeringService.Calculations.Dtos;
using Sylavex.EngineeringService.Commons;
using Sylavex.EngineeringService.CurveZavs;
using Sylavex.EngineeringService.CurveZavs.Dtos;
using Sylavex.EngineeringService.Projects;
using Sylavex.EngineeringService.Projects.Dtos;
using Sylavex.EngineeringService.StormDesignFloods.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Xunit;

namespace Sylavex.EngineeringService.Tests;

[Collection("app")]
public class CommonTests(AppFixture app)
{
    /// <summary>
    /// This fixed project id is the one whose curves the streamline purge works on, as
    /// Curve_upkeep_counts_streamlines_and_purges relies on.
    /// </summary>
    private static readonly Guid StreamlineProjectId = new("3a0e9c40-0f2b-8fbe-531f-95f7bb15cd11");

    /// <summary>
    /// Writes straight through the generic repository in its own unit of work, so no app-service
    /// permission check applies.
    /// </summary>
    private Task<T> Insert<T>(T entity) where T : class, IEntity<Guid> => app.Run<IRepository<T, Guid>, T>(r => r.InsertAsync(entity));

    /// <summary>
    /// Builds a one-pair filter in the shape LambdaExpressionBuilder reads; for example,
    /// Filter("SchemeName", "C1a2b3c") gives [{"id":"SchemeName","value":"C1a2b3c"}], and a string
    /// property then matches by Contains. The limit of 100 keeps all of a tag's rows on one page.
    /// </summary>
    private static GetInputDto Filter(string id, string value, string sorting = null, string selectTypes = null)
        => new() { Filter = JsonSerializer.Serialize(new[] { new { id, value } }), Sorting = sorting, SelectTypes = selectTypes, MaxResultCount = 100 };

    /// <summary>
    /// The scheme name becomes the station code that GetCurveZavByStcd later finds the curve by.
    /// </summary>
    private async Task<Guid> CurveCalculation(string scheme, params (double Z, double V)[] points)
    {
        var cal = await app.Run<ICommonAppService, CalculationDto>(s => s.SaveCalculation(new CalculationDto { SchemeName = scheme, CalculationType = "CurveZav" }));
        await app.Run<CommonAppService, PagedResultDto<CurveZavDto>>(s => s.PostCurveZavList(points.Select(p => new CreateUpdateCurveZavDto { CalculationID = cal.Id, Z = p.Z, V = p.V }).ToList()));
        return cal.Id;
    }

    [Fact]
    public async Task Projects_crud_lists_and_bulk_edits()
    {
        // "P" plus six hex digits; each ProjectName holds the tag, so a Contains filter on it sees
        // only this run's projects.
        var tag = "P" + Guid.NewGuid().ToString("N")[..6];
        var dep = Guid.NewGuid();
        // OrganizationId is what the DepartmentId select type matches later on.
        var a = await app.Run<ProjectAppService, ProjectDto>(s => s.CreateAsync(new CreateUpdateProjectDto { ProjectNumber = tag + "-1", ProjectName = tag + " A", OrganizationId = dep }));
        // Projects -2 and -3 share the name tag + " B", so -3 is dropped and the lists below hold
        // -1, -2 and -4.
        var posted = await app.Run<ProjectAppService, PagedResultDto<ProjectDto>>(s => s.PostList(new()
        {
            new() { ProjectNumber = tag + "-2", ProjectName = tag + " B", FlagArchive = true },
            new() { ProjectNumber = tag + "-3", ProjectName = tag + " B" },
            new() { ProjectNumber = tag + "-4", ProjectName = tag + " C" },
        }));
        Assert.Equal(2, posted.TotalCount); // a name once

        var list = await app.Run<ProjectAppService, PagedResultDto<ProjectDto>>(s => s.GetListAsync(Filter("ProjectName", tag, "ProjectNumber")));
        // All numbers share the tag, so [^2..] compares only the suffixes, and the ascending order
        // gives -1, -2, -4.
        Assert.Equal(new[] { "-1", "-2", "-4" }, list.Items.Select(x => x.ProjectNumber[^2..]));
        // Sorted descending, the matches are -4, -2, -1; skipping 1 and taking 1 gives -2.
        // TotalCount still counts all 3 matches, not just the page.
        var page = await app.Run<ProjectAppService, PagedResultDto<ProjectTableDto>>(s => s.GetListTableAsync(new GetInputDto
            { Filter = Filter("ProjectName", tag).Filter, Sorting = "ProjectNumber DESC", SkipCount = 1, MaxResultCount = 1 }));
        Assert.Equal((3, tag + "-2"), (page.TotalCount, page.Items.Single().ProjectNumber));
        // ArchiveStatus 已归档 picks the row with FlagArchive set, which here is -2 alone.
        var archived = await app.Run<ProjectAppService, PagedResultDto<ProjectSelectDto>>(s => s.GetListSelectAsync(Filter("ProjectName", tag, null, "{\"ArchiveStatus\":\"已归档\"}")));
        Assert.Equal(tag + "-2", archived.Items.Single().ProjectNumber);
        // The doubled braces are literal braces in the interpolated string. Adding DepartmentId
        // dep and status 未归档 leaves only project a.
        var ofDep = await app.Run<ProjectAppService, PagedResultDto<ProjectDto>>(s => s.GetListAsync(Filter("ProjectName", tag, null, $"{{\"DepartmentId\":\"{dep}\",\"ArchiveStatus\":\"未归档\"}}")));
        Assert.Equal(a.Id, ofDep.Items.Single().Id);

        await app.Run<ProjectAppService, ProjectDto>(s => s.UpdateAsync(a.Id, new CreateUpdateProjectDto { ProjectNumber = tag + "-1", ProjectName = tag + " A2" }));
        // only the named props, found by number; ProjectNumber is no create/update member there but the lookup key
        await app.Run<ProjectAppService, PagedResultDto<ProjectDto>>(s => s.PutList(new ProjectAppService.PutListDto
        {
            Dtos = new() { new ProjectDto { ProjectNumber = tag + "-1", ProjectNameShort = "short", ProjectName = "ignored" } },
            Props = new[] { "ProjectNameShort" }, FlagGuid = false
        }));
        // The name is still A2 although the put DTO said "ignored", which shows that only the
        // Props listed were copied.
        var got = await app.Run<ProjectAppService, ProjectDto>(s => s.GetAsync(a.Id));
        Assert.Equal((tag + " A2", "short"), (got.ProjectName, got.ProjectNameShort));
        got.ProjectName = tag + " A3";
        // Without Props, the whole fetched DTO is put back, so the edited name A3 is stored.
        await app.Run<ProjectAppService, PagedResultDto<ProjectDto>>(s => s.PutList(new ProjectAppService.PutListDto { Dtos = new() { got } }));
        Assert.Equal(tag + " A3", (await app.Run<ProjectAppService, ProjectDto>(s => s.GetAsync(a.Id))).ProjectName);

        await app.Run<ProjectAppService, bool>(async s => { await s.DeleteAsync(a.Id); return true; });
        // After deletion GetAsync gives null rather than throwing.
        Assert.Null(await app.Run<ProjectAppService, ProjectDto>(s => s.GetAsync(a.Id)));
        Assert.False(await app.Run<ProjectAppService, bool>(s => s.InitProject())); // projects exist already
    }

    [Fact]
    public async Task Calculations_crud_lists_and_save()
    {
        var tag = "C" + Guid.NewGuid().ToString("N")[..6];
        // The first two rows share the number tag + "1", so only one of them is stored.
        var posted = await app.Run<CalculationAppService, PagedResultDto<CalculationDto>>(s => s.PostList(new()
        {
            new() { CalculationNumber = tag + "1", SchemeName = tag, CalculationType = "A" },
            new() { CalculationNumber = tag + "1", SchemeName = tag, CalculationType = "A" },
            new() { CalculationNumber = tag + "2", SchemeName = tag, CalculationType = "B" },
        }));
        Assert.Equal(2, posted.TotalCount); // a number once
        // SelectTypes narrows to type B on top of the SchemeName filter, leaving only tag + "2".
        var typeB = "{\"CalculationType\":\"B\"}";
        var list = await app.Run<CalculationAppService, PagedResultDto<CalculationDto>>(s => s.GetListAsync(Filter("SchemeName", tag, null, typeB)));
        var select = await app.Run<CalculationAppService, PagedResultDto<CalculationSelectDto>>(s => s.GetListSelectAsync(Filter("SchemeName", tag, null, typeB)));
        var table = await app.Run<CalculationAppService, PagedResultDto<CalculationTableDto>>(s => s.GetListTableAsync(Filter("SchemeName", tag, "CalculationNumber")));
        Assert.Equal(tag + "2", list.Items.Single().CalculationNumber);
        Assert.Equal(tag + "2", select.Items.Single().CalculationNumber);
        Assert.Equal(new[] { tag + "1", tag + "2" }, table.Items.Select(x => x.CalculationNumber));

        var b = list.Items.Single();
        // PutList finds the row by CalculationNumber (FlagGuid false) and sets BuildingName to
        // dam; the UpdateAsync after it then overwrites that with dam2.
        await app.Run<CalculationAppService, PagedResultDto<CalculationDto>>(s => s.PutList(new CalculationAppService.PutListDto
            { Dtos = new() { new CalculationDto { CalculationNumber = tag + "2", BuildingName = "dam" } }, Props = new[] { "BuildingName" }, FlagGuid = false }));
        var updated = await app.Run<CalculationAppService, CalculationDto>(s => s.UpdateAsync(b.Id, new CreateUpdateCalculationDto { CalculationNumber = tag + "2", SchemeName = tag, CalculationType = "B", BuildingName = "dam2" }));
        Assert.Equal("dam2", updated.BuildingName);
        Assert.Equal("dam2", (await app.Run<CalculationAppService, CalculationDto>(s => s.GetAsync(b.Id))).BuildingName);

        // With no ProjectID given, the new calculation is tied to the project GetProject(null)
        // returns, numbered XM-2023-01.
        var saved = await app.Run<CalculationAppService, CalculationDto>(s => s.SaveCalculation(new CalculationDto { SchemeName = tag + "S" }));
        var defaultProject = await app.Run<CommonAppService, ProjectDto>(s => s.GetProject(null));
        Assert.Equal(("XM-2023-01", defaultProject.Id), (defaultProject.ProjectNumber, saved.ProjectID));
        var ownProject = Guid.NewGuid(); // a new calculation keeps the project it names
        Assert.Equal(ownProject, (await app.Run<CalculationAppService, CalculationDto>(s => s.SaveCalculation(new CalculationDto { SchemeName = tag + "O", ProjectID = ownProject }))).ProjectID);
        // The plain user may not create, update or list calculations.
        await app.Refused<CalculationAppService>(s => s.SaveCalculation(new CalculationDto { SchemeName = tag + "R" }));
        await app.Refused<CalculationAppService>(s => s.SaveCalculation(saved));
        await app.Refused<CalculationAppService>(s => s.GetListSelectAsync(new GetInputDto()));
        // Saving under an Id that no row has throws EntityNotFoundException instead of inserting a
        // new row.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => app.Run<CalculationAppService, CalculationDto>(s => s.SaveCalculation(new CalculationDto { Id = Guid.NewGuid(), ProjectID = saved.ProjectID })));
        await app.Run<CalculationAppService, bool>(async s => { await s.DeleteAsync(b.Id); return true; });
        Assert.Null(await app.Run<CalculationAppService, CalculationDto>(s => s.GetAsync(b.Id)));
    }

    [Fact]
    public async Task Outside_role_admin_only_rows_of_own_organizations_are_seen()
    {
        var tag = "V" + Guid.NewGuid().ToString("N")[..6];
        var email = tag + "@test.local";
        var user = await Insert(new IdentityUser { UserName = tag, Email = email });
        // The user's organization path is .0.0001.<tag>.; the first project below lies under it.
        var org = await Insert(new Organization { Name = tag, CascadeId = ".0.0001." + tag + "." });
        await Insert(new UserOrganization { UserId = user.Id, OrganizationId = org.Id });
        var role = await Insert(new IdentityRole { Name = tag });
        await Insert(new IdentityUserRole { UserId = user.Id, RoleId = role.Id });
        // Gives the role the project permission, so this user, unlike the plain one, may call
        // GetListAsync.
        await Insert(new PermissionGrant { Name = "EngineeringService.Project", RoleName = tag });
        foreach (var cascade in new[] { ".0.0001." + tag + ".0002.", ".0.0009.", null, ".0.0007.0003." })
            await Insert(new Project { ProjectNumber = tag, ProjectName = tag + cascade, CascadeId = cascade });

        var asUser = await app.Run<ProjectAppService, PagedResultDto<ProjectDto>>(s => s.GetListAsync(Filter("ProjectNumber", tag)), email);
        var asAdmin = await app.Run<ProjectAppService, PagedResultDto<ProjectDto>>(s => s.GetListAsync(Filter("ProjectNumber", tag)));
        // The user sees three of the four rows: all but the one under .0.0009. The row with no
        // CascadeId and the one under .0.0007.0003. stay visible.
        Assert.Equal(3, asUser.TotalCount);
        Assert.DoesNotContain(asUser.Items, x => x.CascadeId == ".0.0009.");
        // The admin sees all four rows, whatever their organization.
        Assert.Equal(4, asAdmin.TotalCount);
        // The plain user, who has no role, is refused the same list.
        await app.Refused<ProjectAppService>(s => s.GetListAsync(Filter("ProjectNumber", tag)));
    }

    [Fact]
    public async Task Common_calculations_and_design_storm_results()
    {
        // A shorthand that lets Run infer its type arguments from the lambda's type.
        var common = (Func<CommonAppService, Task<CalculationDto>> f) => app.Run(f);
        // Guid.Empty, like null, yields the default project; asking by that project's id returns
        // the same project.
        var project = await app.Run<CommonAppService, ProjectDto>(s => s.GetProject(Guid.Empty));
        var byId = await app.Run<CommonAppService, ProjectDto>(s => s.GetProject(project.Id));
        Assert.Equal("XM-2023-01", byId.ProjectNumber);

        var saved = await common(s => s.SaveCalculation(new CalculationDto { SchemeName = "first" }));
        var ownProject = Guid.NewGuid(); // a new calculation keeps the project it names
        Assert.Equal(ownProject, (await common(s => s.SaveCalculation(new CalculationDto { SchemeName = "own", ProjectID = ownProject }))).ProjectID);
        saved.SchemeName = "renamed";
        // Saving a DTO that has an existing Id updates that row.
        await common(s => s.SaveCalculation(saved));
        Assert.Equal("renamed", (await common(s => s.GetCalculation(saved.Id))).SchemeName);
        var listed = await app.Run<CommonAppService, PagedResultDto<CalculationDto>>(s => s.GetCalculationList(project.Id));
        Assert.Contains(listed.Items, x => x.Id == saved.Id);
        var posted = await app.Run<CommonAppService, PagedResultDto<CalculationDto>>(s => s.PostCalculationList(new() { new() { CalculationNumber = "n1" } }));
        Assert.NotEqual(Guid.Empty, posted.Items.Single().Id);
        Assert.True(await app.Run<CommonAppService, bool>(s => s.DeleteCalculation(saved.Id)));
        Assert.Null(await common(s => s.GetCalculation(saved.Id)));

        // A random id is enough, since no calculation row is needed for a design storm result.
        var calId = Guid.NewGuid();
        await app.Run<CommonAppService, DesignStormResultDto>(s => s.SaveDesignStormResult(new CreateUpdateDesignStormResultDto { CalculationID = calId, H24Average = 166.1 }));
        // The same CalculationID makes this save update the first one's row.
        await app.Run<CommonAppService, DesignStormResultDto>(s => s.SaveDesignStormResult(new CreateUpdateDesignStormResultDto { CalculationID = calId, H24Average = 180, Cv24h = 0.4 }));
        var dsr = await app.Run<CommonAppService, DesignStormResultDto>(s => s.GetDesignStormResult(calId));
        Assert.Equal((180d, 0.4), (dsr.H24Average, dsr.Cv24h)); // the update of the same row is kept
    }

    [Fact]
    public async Task Reservoir_curves_replace_save_and_interpolate()
    {
        var stcd = "ST" + Guid.NewGuid().ToString("N")[..6];
        var calId = await CurveCalculation(stcd, (100, 10), (101, 30));
        // This scheme name contains stcd, yet its point (1, 1) does not appear in the lookup
        // below.
        await CurveCalculation(stcd + "x", (1, 1));
        // Posting for a calculation that already has points replaces them: 100 and 102 remain, and
        // 101 is gone.
        await app.Run<CommonAppService, PagedResultDto<CurveZavDto>>(s => s.PostCurveZavList(new()
            { new() { CalculationID = calId, Z = 100, V = 10 }, new() { CalculationID = calId, Z = 102, V = 50 } }));
        var byStcd = await app.Run<CurveZavAppService, List<CurveZavDto>>(s => s.GetCurveZavByStcd(stcd));
        Assert.Equal(new[] { 100d, 102d }, byStcd.Select(x => x.Z)); // replaced, not appended

        // levels 101 (between), 100 (exact), 99 (below the curve: no capacity)
        var dto = new Commons.SkZvDto { stcd = stcd, rsLevelStart = 101, rsLevelEnd = 100, rsLevelMin = 99 };
        // 101 lies between the stored points 100→10 and 102→50: 10 + (101−100)·(50−10)/(102−100) =
        // 30.
        var inter = await app.Run<CommonAppService, Commons.SkZvDto>(s => s.InterSkZv(dto));
        Assert.Equal((30d, 10d, 0d), (inter.rsCapStart, inter.rsCapEnd, inter.rsCapMin));
        var viaCurve = await app.Run<CurveZavAppService, List<CurveZavs.SkZvDto>>(s => s.InterSkZvList(new() { new() { stcd = stcd, rsLevelMax = 101.5 } }));
        // 10 + (101.5−100)·40/2 = 40.
        Assert.Equal(40, viaCurve.Single().rsCapMax);

        var point = await app.Run<CurveZavAppService, CurveZavDto>(s => s.SaveModelDtoAsync(new CurveZavDto { CalculationID = calId, Z = 103, V = 70 }));
        // The copy flag makes a new point in a new calculation whose scheme name is stcd + "-副本",
        // rather than updating point.Id.
        var copy = await app.Run<CurveZavAppService, CurveZavDto>(s => s.SaveModelDtoAsync(new CurveZavDto { Id = point.Id, CalculationID = calId, Z = 103, V = 70 }, true));
        Assert.NotEqual(point.Id, copy.Id);
        Assert.NotEqual(calId, copy.CalculationID);
        Assert.Equal(stcd + "-副本", (await app.Run<ICommonAppService, CalculationDto>(s => s.GetCalculation(copy.CalculationID))).SchemeName);
        // The original calculation keeps its own three points: 100, 102 and 103.
        Assert.Equal(3, (await app.Run<CurveZavAppService, List<CurveZavDto>>(s => s.GetByCalculationID(calId))).Count);

        var current = await app.Run<CurveZavAppService, List<CurveZavDto>>(s => s.GetByCalculationID(calId));
        current[0].V = 11;
        // Saving a list for calId keeps only the points listed: 100 (now 11) and the new 104; 102
        // and 103 are dropped.
        var kept = await app.Run<CurveZavAppService, PagedResultDto<CurveZavDto>>(s => s.SaveModelListDtoAsync(new() { current[0], new CurveZavDto { Z = 104, V = 90 } }, calId));
        Assert.Equal(new[] { (100d, 11d), (104d, 90d) }, kept.Items.OrderBy(x => x.Z).Select(x => (x.Z, x.V)));
        // The plain user is refused each of the curve writes.
        await app.Refused<CurveZavAppService>(s => s.SaveModelDtoAsync(new CurveZavDto { CalculationID = calId, Z = 105, V = 95 }));
        await app.Refused<CurveZavAppService>(s => s.SaveModelDtoAsync(kept.Items[0]));
        await app.Refused<CurveZavAppService>(s => s.SaveModelListDtoAsync(new(), calId));
        await app.Refused<CurveZavAppService>(s => s.PostCurveZavList(new()));
    }

    [Fact]
    public async Task Curve_upkeep_counts_streamlines_and_purges()
    {
        // Insert only when missing, because a second row with the same fixed Id would clash.
        if (await app.Run<IRepository<Project, Guid>, Project>(r => r.FindAsync(StreamlineProjectId)) == null)
            await Insert(new Project { Id = StreamlineProjectId, ProjectNumber = "ZV" });
        var cal = await Insert(new Calculation { ProjectID = StreamlineProjectId });
        // 41 points from 10 to 12 by 0.05: dense, so all but the whole metres go
        await app.Run<CommonAppService, PagedResultDto<CurveZavDto>>(s => s.PostCurveZavList(Enumerable.Range(0, 41)
            .Select(i => new CreateUpdateCurveZavDto { CalculationID = cal.Id, Z = 10 + i * 0.05, V = i }).ToList()));

        var nums = await app.Run<CurveZavAppService, PagedResultDto<CalculationDto>>(s => s.GetZavNums());
        // GetZavNums writes each calculation's point count into CalculationNumber: "41" here.
        Assert.Equal("41", nums.Items.Single(x => x.Id == cal.Id).CalculationNumber);
        Assert.Equal("41", (await app.Run<ICommonAppService, CalculationDto>(s => s.GetCalculation(cal.Id))).CalculationNumber); // kept by the unit of work

        // Both purges are refused to the plain user.
        await app.Refused<CurveZavAppService>(s => s.DeleteStreamlineZav());
        await app.Refused<CurveZavAppService>(s => s.DeleteHardZav());
        Assert.True(await app.Run<CurveZavAppService, bool>(s => s.DeleteStreamlineZav()));
        // Rounding strips the floating-point noise that 10 + i·0.05 can carry.
        Assert.Equal(new[] { 10d, 11d, 12d }, (await app.Run<CurveZavAppService, List<CurveZavDto>>(s => s.GetByCalculationID(cal.Id))).Select(x => Math.Round(x.Z, 6)));
        Assert.True(await app.Run<CommonAppService, bool>(s => s.DeleteHardZav()));
        // IgnoreQueryFilters counts soft-deleted rows too; only 3 left means the 38 thinned points
        // are physically gone.
        var rows = await app.Run<IRepository<CurveZav, Guid>, int>(async r => (await r.GetDbSetAsync()).IgnoreQueryFilters().Count(x => x.CalculationID == cal.Id));
        Assert.Equal(3, rows);
    }

    [Fact]
    public void Rainfall_intensity_and_peak_discharge()
    {
        var sz = app.Call<CommonAppService, SzRainfallIntensity>(s => s.SzRainfallIntensityCal(5, 1, SzRainfallIntensity.TypeRegion.Western));
        // Western, 1 year: n = 1.016, b = 33.494, A = 12140.566; q = A/(t+b)^n, depth = q/167·t
        var q = 12140.566 / Math.Pow(5 + 33.494, 1.016);
        Assert.Equal(q, sz.QIntensity, 6);
        Assert.Equal(q / 167 * 5, sz.Rainfall, 6);
        // A region value outside the enum throws ArgumentException.
        Assert.Throws<ArgumentException>(() => app.Call<CommonAppService, double>(s => s.SzRainfallIntensityCal(5, 1, (SzRainfallIntensity.TypeRegion)99).QIntensity));
        // a period between the table's 5 and 10 years lies between their intensities
        double Eastern(int years) => app.Call<CommonAppService, double>(s => s.SzRainfallIntensityCal(5, years, SzRainfallIntensity.TypeRegion.Eastern).QIntensity);
        // InRange takes the 5-year value as the low bound and the 10-year value as the high one,
        // so intensity must rise with the period.
        Assert.InRange(Eastern(7), Eastern(5), Eastern(10));

        // C2 = 0.044 for 10 years: Q = C2·H24p·F^0.84
        Assert.Equal(0.044 * 200, app.Call<CommonAppService, GdPeakDischarge>(s => s.GdPeakDischargeCal(1, 200, 10)).Q, 9);
        var p3 = app.Call<CommonAppService, GdPeakDischarge>(s => s.GdPeakDischargeCalByP3kp());
        Assert.InRange(p3.Kp, 1.3, 1.8);
        // Q matches the 10-year C2 times Kp times 166.1, so this call works from a 24-hour depth
        // of 166.1 and an F^0.84 of 1.
        Assert.Equal(0.044 * p3.Kp * 166.1, p3.Q, 9);
        // A 7-year period is refused with ArgumentException here, whereas the rainfall formula
        // accepts a 7-year period.
        Assert.Throws<ArgumentException>(() => app.Call<CommonAppService, GdPeakDischarge>(s => s.GdPeakDischargeCal(1, 200, 7)));
    }

    [Fact]
    public void Upload_becomes_dto_json()
    {
        // The header names properties Z and V. The trailing newline gives an empty line, which the
        // import drops, so two rows come back.
        var json = app.Call<CommonAppService, string>(s => s.ExportModelDtoFromUpload(AppFixture.File("CurveZav.txt", "Z\tV\n100\t10.5\n101\t30\n")));
        var rows = JsonSerializer.Deserialize<List<CurveZavDto>>(json);
        Assert.Equal(new[] { (100d, 10.5), (101d, 30d) }, rows.Select(x => (x.Z, x.V)));
    }

    [Fact]
    public async Task Host_serves_routes_signs_in_and_refuses()
    {
        var admin = app.CreateClient();
        var tag = "H" + Guid.NewGuid().ToString("N")[..6];
        await Insert(new IdentityUser { UserName = tag, Email = tag + "@test.local" });
        var plain = app.CreateClient(tag + "@test.local");

        // The sample route answers an anonymous client.
        Assert.Contains("\"value\":42", await app.CreateClient(null).GetStringAsync("api/app/common/sample"));
        Assert.Contains("XM-2023-01", await admin.GetStringAsync("api/app/project?Sorting=ProjectNumber&MaxResultCount=100"));
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("api/app/common/authorized")).StatusCode);
        // The authorized route needs a signed-in user.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.CreateClient(null).GetAsync("api/app/common/authorized")).StatusCode);
        // A token for an email with no user is rejected even on the route that anonymous clients
        // reach.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.CreateClient("nobody@test.local").GetAsync("api/app/common/sample")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.CreateClient(null).GetAsync("api/app/curve-zav")).StatusCode);
        // The plain user is signed in but holds no permission, so the answer is 403, not 401.
        Assert.Equal(HttpStatusCode.Forbidden, (await plain.GetAsync("api/app/curve-zav")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("api/app/curve-zav")).StatusCode);
        // A PUT to an id that no row has answers 404.
        var missing = await admin.PutAsync($"api/app/curve-zav/{Guid.NewGuid()}", new StringContent("{}", System.Text.Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
    }
}

/// <summary>
/// Takes EmptyAppFixture as its own class fixture outside the "app" collection, so its database
/// starts with no project.
/// </summary>
public class InitProjectTests(EmptyAppFixture app) : IClassFixture<EmptyAppFixture>
{
    [Fact]
    public async Task InitProject_seeds_the_two_default_projects_once()
    {
        // The first call seeds and returns true; the second finds projects and returns false.
        Assert.True(await app.Run<ProjectAppService, bool>(s => s.InitProject()));
        Assert.False(await app.Run<ProjectAppService, bool>(s => s.InitProject()));
        var list = await app.Run<ProjectAppService, PagedResultDto<ProjectDto>>(s => s.GetListAsync(new GetInputDto()));
        // Unsorted, the list gives XM-2023-01 before XM-2023-00.
        Assert.Equal(new[] { "XM-2023-01", "XM-2023-00" }, list.Items.Select(x => x.ProjectNumber));
    }
}

/*
 * Starts the web host against a SQLite file that belongs to this fixture instance, seeds the
 * default projects unless a subclass turns that off, and deletes the file on disposal. Run is the
 * core: it opens a fresh DI scope, swaps in a principal built for the given email, calls the
 * resolved service, then completes the unit of work. Call, Refused and the tests all go through
 * Run, while CreateClient reaches the same host over HTTP with the email as bearer token.
 */
using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Sylavex.EngineeringService.Projects;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.Security.Claims;
using Volo.Abp.Uow;
using Xunit;

namespace Sylavex.EngineeringService.Tests;

/// <summary>
/// Every test class marked [Collection("app")] shares one AppFixture, and so one database; xUnit
/// runs them one after another.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>;

/// <summary>
/// The host on a SQLite file of its own, with the seeded admin; each call runs in a unit of work as an HTTP call does.
/// </summary>
public class AppFixture : IAsyncLifetime
{
    public const string AdminEmail = "admin@engineering.local";
    private readonly string _database = Path.Combine(Path.GetTempPath(), $"engineering-{Guid.NewGuid():N}.db");
    private WebApplicationFactory<Program> _factory;

    protected virtual bool InitProjects => true;

    public IServiceProvider Services => _factory.Services;

    public async Task InitializeAsync()
    {
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
        {
            // With pooling off, connections close when they are disposed, so DisposeAsync can
            // delete the file.
            builder.UseSetting("ConnectionStrings:Default", $"Data Source={_database};Pooling=false");
            builder.UseSetting("Admin:Email", AdminEmail);
        });
        // Seeding runs as the admin. EmptyAppFixture sets InitProjects to false so InitProject can
        // be tested on an empty database.
        if (InitProjects) await Run<ProjectAppService, bool>(s => s.InitProject());
    }

    public async Task DisposeAsync()
    {
        await _factory.DisposeAsync();
        System.IO.File.Delete(_database);
    }

    public async Task<T> Run<TService, T>(Func<TService, Task<T>> call, string email = AdminEmail)
    {
        // A new scope per call keeps scoped services such as repositories and the unit of work
        // from leaking between calls.
        using var scope = Services.CreateScope();
        var services = scope.ServiceProvider;
        // A null email gives a null principal; the stub accessor then falls back to the HTTP user,
        // which is null outside a request.
        var principal = email == null ? null : await services.GetRequiredService<IdentityUserManager>().CreatePrincipalAsync(email);
        using (services.GetRequiredService<ICurrentPrincipalAccessor>().Change(principal))
        {
            var result = await call(services.GetRequiredService<TService>());
            // This is reached only if the call returns, so a call that throws leaves the unit of
            // work uncompleted.
            await services.GetRequiredService<UnitOfWork>().CompleteAsync();
            return result;
        }
    }

    /// <summary>Asserts that a signed-in user who holds no permission is refused the call.</summary>
    public async Task Refused<TService>(Func<TService, Task> call)
    {
        const string email = "plain@test.local";
        // The plain user is inserted only when no row has its email, so repeated Refused calls
        // reuse one user; != null just turns the row into the bool Run needs.
        await Run<IRepository<IdentityUser, Guid>, bool>(async r => (await r.FirstOrDefaultAsync(x => x.Email == email) ?? await r.InsertAsync(new IdentityUser { UserName = "plain", Email = email })) != null);
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => Run<TService, bool>(async s => { await call(s); return true; }, email));
    }

    public T Call<TService, T>(Func<TService, T> call, string email = AdminEmail)
        => Run<TService, T>(s => Task.FromResult(call(s)), email).GetAwaiter().GetResult();

    public HttpClient CreateClient(string email = AdminEmail)
    {
        var client = _factory.CreateClient();
        // The email itself is sent as the bearer token. A null email sends no header and gives an
        // anonymous client.
        if (email != null) client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", email);
        return client;
    }

    public static IFormFile File(string fileName, string content)
    {
        var bytes = Encoding.UTF8.GetBytes(content);
        // FormFile reads ContentType from Headers, which would be null if not set here.
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "files", fileName) { Headers = new HeaderDictionary() };
    }
}

/// <summary>A host whose database holds no project yet.</summary>
public class EmptyAppFixture : AppFixture
{
    protected override bool InitProjects => false;
}

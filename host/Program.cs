/*
 * Builds the web host from the ABP host module and initializes ABP against the built service
 * provider. In a scoped provider it then creates the database if missing and seeds an admin user
 * from the Admin:Email setting, using the permission grant repository and the permission
 * definitions. Only after that does it add sign-in middleware, map the controllers and run.
 */
using Microsoft.EntityFrameworkCore;
using Sylavex.EngineeringService;
using Sylavex.EngineeringService.EntityFrameworkCore;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;

var builder = WebApplication.CreateBuilder(args);
await builder.Services.AddApplicationAsync<EngineeringServiceHttpApiHostModule>();
var app = builder.Build();
await app.Services.GetRequiredService<IAbpApplicationWithExternalServiceProvider>().InitializeAsync(app.Services);

// 建库并创建管理员（角色 admin，授予全部权限）
using (var scope = app.Services.CreateScope())
{
    var services = scope.ServiceProvider;
    await services.GetRequiredService<EngineeringServiceDbContext>().Database.EnsureCreatedAsync();
    await services.GetRequiredService<IdentityUserManager>().SeedAdminAsync(
        app.Configuration["Admin:Email"],
        services.GetRequiredService<IRepository<PermissionGrant, Guid>>(),
        services.GetRequiredService<PermissionDefinitionManager>());
}

app.UseAbpSignIn();
app.MapControllers();
app.Run();

public partial class Program
{
}

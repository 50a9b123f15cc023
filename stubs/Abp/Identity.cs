// Stand-in for ABP's identity module (Volo.Abp.Identity and its EF Core module): users, roles and their links as tables, the user manager, admin seeding.
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;

namespace Volo.Abp.Identity
{
    public class IdentityUser : AggregateRoot<Guid>
    {
        public string UserName { get; set; }
        public string Email { get; set; }
    }

    public class IdentityRole : AggregateRoot<Guid>
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Has its own Guid key here; in ABP a user-role link is keyed by UserId and RoleId together
    /// and lives in the user's Roles collection.
    /// </summary>
    public class IdentityUserRole : Entity<Guid>
    {
        public Guid UserId { get; set; }
        public Guid RoleId { get; set; }
    }

    public class IdentityUserManager(
        IRepository<IdentityUser, Guid> userRepository,
        IRepository<IdentityRole, Guid> roleRepository,
        IRepository<IdentityUserRole, Guid> userRoleRepository) : ITransientDependency
    {
        public async Task<IdentityUser> FindByEmailAsync(string email)
        {
            if (email == null) return null;
            var upper = email.ToUpperInvariant();
            return (await userRepository.GetQueryableAsync()).FirstOrDefault(x => x.Email.ToUpper() == upper);
        }

        public async Task<IList<string>> GetRolesAsync(IdentityUser user)
        {
            ArgumentNullException.ThrowIfNull(user);
            var roleIds = (await userRoleRepository.GetQueryableAsync()).Where(x => x.UserId == user.Id).Select(x => x.RoleId).ToList();
            return (await roleRepository.GetQueryableAsync()).Where(x => roleIds.Contains(x.Id)).Select(x => x.Name).ToList();
        }

        /// <summary>The signed-in principal of a known user (id, e-mail, roles); null for an unknown e-mail.</summary>
        public async Task<ClaimsPrincipal> CreatePrincipalAsync(string email)
        {
            var user = await FindByEmailAsync(email);
            if (user == null) return null;
            var claims = new List<Claim> { new(ClaimTypes.NameIdentifier, user.Id.ToString()), new(ClaimTypes.Email, user.Email) };
            claims.AddRange((await GetRolesAsync(user)).Select(x => new Claim(ClaimTypes.Role, x)));
            return new ClaimsPrincipal(new ClaimsIdentity(claims, "Bearer"));
        }

        /// <summary>Makes the user with role admin if missing, and grants role admin every defined permission.</summary>
        public async Task SeedAdminAsync(string email, IRepository<PermissionGrant, Guid> grantRepository, PermissionDefinitionManager definitions)
        {
            var role = (await roleRepository.GetQueryableAsync()).FirstOrDefault(x => x.Name == "admin")
                       ?? await roleRepository.InsertAsync(new IdentityRole { Name = "admin" });
            var user = await FindByEmailAsync(email)
                       ?? await userRepository.InsertAsync(new IdentityUser { UserName = "admin", Email = email });
            if (!(await userRoleRepository.GetQueryableAsync()).Any(x => x.UserId == user.Id && x.RoleId == role.Id))
                await userRoleRepository.InsertAsync(new IdentityUserRole { UserId = user.Id, RoleId = role.Id });
            var granted = (await grantRepository.GetQueryableAsync()).Where(x => x.RoleName == "admin").Select(x => x.Name).ToList();
            await grantRepository.InsertManyAsync(definitions.Names.Except(granted).Select(x => new PermissionGrant { Name = x, RoleName = "admin" }));
        }
    }
}

namespace Volo.Abp.Identity.EntityFrameworkCore
{
    public class AbpIdentityEntityFrameworkCoreModule : AbpModule { }

    public static class IdentityModelBuilderExtensions
    {
        /// <summary>Identity and permission grant tables, for the context that holds them.</summary>
        public static void ConfigureIdentity(this ModelBuilder builder)
        {
            builder.Entity<IdentityUser>().ToTable("AbpUsers");
            builder.Entity<IdentityRole>().ToTable("AbpRoles");
            builder.Entity<IdentityUserRole>().ToTable("AbpUserRoles");
            // ABP's ConfigureIdentity maps no permission grants; that table comes from the
            // permission management module's own configuration.
            builder.Entity<PermissionGrant>().ToTable("AbpPermissionGrants");
        }
    }
}

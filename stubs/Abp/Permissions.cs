// Stand-in for ABP's permission system (Volo.Abp.Authorization, PermissionManagement): defined permissions become ASP.NET Core policies granted to roles by rows.
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException(string message) : Exception(message) { }
}

namespace Volo.Abp.Authorization.Permissions
{
    public class PermissionGrant : Entity<Guid>
    {
        public string Name { get; set; }
        public string RoleName { get; set; }
    }

    public interface IPermissionDefinitionProvider
    {
        void Define(IPermissionDefinitionContext context);
    }

    public abstract class PermissionDefinitionProvider : IPermissionDefinitionProvider, ITransientDependency
    {
        public abstract void Define(IPermissionDefinitionContext context);
    }

    public interface IPermissionDefinitionContext
    {
        PermissionGroupDefinition AddGroup(string name);
    }

    public class PermissionGroupDefinition(List<string> names)
    {
        public PermissionDefinition AddPermission(string name)
        {
            names.Add(name);
            return new PermissionDefinition(names, name);
        }
    }

    public class PermissionDefinition(List<string> names, string name)
    {
        public string Name => name;
        public PermissionDefinition AddChild(string childName) => new PermissionGroupDefinition(names).AddPermission(childName);
    }

    /// <summary>Every permission name that the providers define.</summary>
    public class PermissionDefinitionManager : ISingletonDependency, IPermissionDefinitionContext
    {
        private readonly List<string> _names = new();

        public PermissionDefinitionManager(IEnumerable<IPermissionDefinitionProvider> providers)
        {
            foreach (var provider in providers) provider.Define(this);
        }

        public IReadOnlyList<string> Names => _names;
        /// <summary>
        /// The group name is ignored, and a repeated permission name is added again; ABP keeps
        /// named groups and throws on duplicates.
        /// </summary>
        public PermissionGroupDefinition AddGroup(string name) => new(_names);
    }

    public class PermissionRequirement(string name) : IAuthorizationRequirement
    {
        public string Name => name;
    }

    /// <summary>Makes each defined permission name a policy that needs a signed-in user and a grant to one of the user's roles.</summary>
    public class PermissionPolicyProvider(IOptions<AuthorizationOptions> options, PermissionDefinitionManager definitions)
        : DefaultAuthorizationPolicyProvider(options)
    {
        public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
        {
            var policy = await base.GetPolicyAsync(policyName);
            if (policy != null || !definitions.Names.Contains(policyName)) return policy;
            return new AuthorizationPolicyBuilder().RequireAuthenticatedUser().AddRequirements(new PermissionRequirement(policyName)).Build();
        }
    }

    public class PermissionRequirementHandler(IRepository<PermissionGrant, Guid> grantRepository) : AuthorizationHandler<PermissionRequirement>
    {
        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
        {
            var roles = context.User.FindAll(ClaimTypes.Role).Select(x => x.Value).ToList();
            // Only role grants count here; ABP's grants carry a provider name and key, so they can
            // also go to a single user or client.
            if (roles.Count > 0 && (await grantRepository.GetQueryableAsync()).Any(x => x.Name == requirement.Name && roles.Contains(x.RoleName)))
                context.Succeed(requirement);
        }
    }
}

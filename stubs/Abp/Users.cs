// Stand-in for ABP's current user (Volo.Abp.Users, Volo.Abp.Security.Claims): the principal of the HTTP call, or one a test sets.
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Security.Claims;

namespace Volo.Abp.Security.Claims
{
    public interface ICurrentPrincipalAccessor
    {
        ClaimsPrincipal Principal { get; }
        IDisposable Change(ClaimsPrincipal principal);
    }

    public class CurrentPrincipalAccessor(IHttpContextAccessor httpContextAccessor) : ICurrentPrincipalAccessor, ISingletonDependency
    {
        private readonly AsyncLocal<ClaimsPrincipal> _changed = new();

        /// <summary>
        /// ABP's accessor falls back to Thread.CurrentPrincipal when there is no HTTP user; this
        /// stub returns null instead, so outside a request only Change supplies a principal.
        /// </summary>
        public ClaimsPrincipal Principal => _changed.Value ?? httpContextAccessor.HttpContext?.User;

        public IDisposable Change(ClaimsPrincipal principal)
        {
            var parent = _changed.Value;
            _changed.Value = principal;
            return new DisposeAction(() => _changed.Value = parent);
        }
    }
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        Guid? Id { get; }
        string Email { get; }
    }

    public class CurrentUser(ICurrentPrincipalAccessor principalAccessor) : ICurrentUser, ITransientDependency
    {
        private ClaimsPrincipal Principal => principalAccessor.Principal;
        public Guid? Id => Guid.TryParse(Principal?.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var id) ? id : null;
        public string Email => Principal?.FindFirst(ClaimTypes.Email)?.Value;
    }

    public static class CurrentUserExtensions
    {
        public static Guid GetId(this ICurrentUser currentUser) => currentUser.Id.Value;
    }
}

// Stand-in for ABP's application layer (Volo.Abp.Ddd.Application, .Application.Contracts): DTO bases, application services, CRUD service.
using System.Linq.Dynamic.Core;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Authorization;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Security.Claims;
using Volo.Abp.Users;

namespace Volo.Abp.Application.Dtos
{
    public class EntityDto<TKey>
    {
        public TKey Id { get; set; }
    }

    public class PagedResultDto<T>
    {
        public PagedResultDto() { }

        public PagedResultDto(long totalCount, IReadOnlyList<T> items)
        {
            TotalCount = totalCount;
            Items = items;
        }

        public long TotalCount { get; set; }
        public IReadOnlyList<T> Items { get; set; } = new List<T>();
    }

    public class PagedAndSortedResultRequestDto
    {
        public string Sorting { get; set; }
        public int SkipCount { get; set; }
        public int MaxResultCount { get; set; } = 10;
    }
}

namespace Volo.Abp.Application
{
    /// <summary>Application services are registered through a factory that hands them the service provider.</summary>
    public class AbpDddApplicationModule : AbpModule
    {
        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            foreach (var descriptor in services.Where(d => !d.IsKeyedService && d.ImplementationType != null
                         && typeof(Services.ApplicationService).IsAssignableFrom(d.ImplementationType)).ToList())
            {
                var type = descriptor.ImplementationType;
                services[services.IndexOf(descriptor)] = new ServiceDescriptor(descriptor.ServiceType, sp =>
                {
                    // The stub sets LazyServiceProvider to the plain service provider through a
                    // factory, while ABP property-injects an IAbpLazyServiceProvider.
                    var service = (Services.ApplicationService)ActivatorUtilities.CreateInstance(sp, type);
                    service.LazyServiceProvider = sp;
                    return service;
                }, descriptor.Lifetime);
            }
        }
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IRemoteService { }

    public interface IApplicationService : IRemoteService { }

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        public IServiceProvider LazyServiceProvider { get; set; }
        protected Type LocalizationResource { get; set; }
        protected Type ObjectMapperContext { get; set; }
        protected IObjectMapper ObjectMapper => LazyServiceProvider.GetRequiredService<IObjectMapper>();
        protected ICurrentUser CurrentUser => LazyServiceProvider.GetRequiredService<ICurrentUser>();
        protected IDataFilter DataFilter => LazyServiceProvider.GetRequiredService<IDataFilter>();

        /// <summary>No-op for an empty name; otherwise the permission must be granted to the caller.</summary>
        protected async Task CheckPolicyAsync(string policyName)
        {
            if (string.IsNullOrEmpty(policyName)) return;
            var principal = LazyServiceProvider.GetRequiredService<ICurrentPrincipalAccessor>().Principal ?? new ClaimsPrincipal(new ClaimsIdentity());
            var result = await LazyServiceProvider.GetRequiredService<IAuthorizationService>().AuthorizeAsync(principal, policyName);
            if (!result.Succeeded) throw new AbpAuthorizationException("Authorization failed: " + policyName);
        }
    }

    public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput> : ApplicationService
        where TEntity : class, IEntity<TKey>
    {
        protected IRepository<TEntity, TKey> Repository { get; }

        protected CrudAppService(IRepository<TEntity, TKey> repository)
        {
            Repository = repository;
        }

        protected virtual string GetPolicyName { get; set; }
        protected virtual string GetListPolicyName { get; set; }
        protected virtual string CreatePolicyName { get; set; }
        protected virtual string UpdatePolicyName { get; set; }
        protected virtual string DeletePolicyName { get; set; }

        protected virtual Task CheckGetPolicyAsync() => CheckPolicyAsync(GetPolicyName);
        protected virtual Task CheckGetListPolicyAsync() => CheckPolicyAsync(GetListPolicyName);
        protected virtual Task CheckCreatePolicyAsync() => CheckPolicyAsync(CreatePolicyName);
        protected virtual Task CheckUpdatePolicyAsync() => CheckPolicyAsync(UpdatePolicyName);
        protected virtual Task CheckDeletePolicyAsync() => CheckPolicyAsync(DeletePolicyName);

        public virtual async Task<TEntityDto> GetAsync(TKey id)
        {
            await CheckGetPolicyAsync();
            return ObjectMapper.Map<TEntity, TEntityDto>(await Repository.GetAsync(id));
        }

        public virtual async Task<Dtos.PagedResultDto<TEntityDto>> GetListAsync(TGetListInput input)
        {
            await CheckGetListPolicyAsync();
            var query = await Repository.GetQueryableAsync();
            var totalCount = query.Count();
            if (input is Dtos.PagedAndSortedResultRequestDto paged)
            {
                // Without Sorting, the stub keeps the order the repository returns, whereas ABP's
                // CrudAppService applies a default sort.
                if (!string.IsNullOrWhiteSpace(paged.Sorting)) query = query.OrderBy(paged.Sorting);
                query = query.Skip(paged.SkipCount).Take(paged.MaxResultCount);
            }
            return new Dtos.PagedResultDto<TEntityDto>(totalCount, ObjectMapper.Map<List<TEntity>, List<TEntityDto>>(query.ToList()));
        }

        public virtual async Task<TEntityDto> CreateAsync(TCreateInput input)
        {
            await CheckCreatePolicyAsync();
            // The stub maps input straight to an entity, whereas ABP's CrudAppService also assigns
            // a new Guid Id and the current tenant before inserting.
            var entity = await Repository.InsertAsync(ObjectMapper.Map<TCreateInput, TEntity>(input));
            return ObjectMapper.Map<TEntity, TEntityDto>(entity);
        }

        public virtual async Task<TEntityDto> UpdateAsync(TKey id, TUpdateInput input)
        {
            await CheckUpdatePolicyAsync();
            var entity = await Repository.GetAsync(id);
            ObjectMapper.Map(input, entity);
            await Repository.UpdateAsync(entity);
            return ObjectMapper.Map<TEntity, TEntityDto>(entity);
        }

        public virtual async Task DeleteAsync(TKey id)
        {
            await CheckDeletePolicyAsync();
            await Repository.DeleteAsync(id);
        }
    }
}

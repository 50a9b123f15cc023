// Stand-in for ABP's EF Core integration (Volo.Abp.EntityFrameworkCore, Volo.Abp.Uow): base context with soft delete, repositories, unit of work.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Uow;

namespace Volo.Abp.Uow
{
    /// <summary>The contexts of one scope (an HTTP call or a test's unit): what is still tracked as changed is saved at its end.</summary>
    public class UnitOfWork : IScopedDependency
    {
        public List<DbContext> DbContexts { get; } = new();

        /// <summary>
        /// Only calls SaveChangesAsync on contexts with changes; there is no transaction to commit
        /// or roll back as in ABP's unit of work.
        /// </summary>
        public async Task CompleteAsync()
        {
            foreach (var dbContext in DbContexts.Where(x => x.ChangeTracker.HasChanges())) await dbContext.SaveChangesAsync();
        }
    }
}

namespace Volo.Abp.EntityFrameworkCore
{
    public abstract class AbpDbContext<TDbContext> : DbContext, IHasHardDeletes where TDbContext : DbContext
    {
        private readonly IDataFilter _dataFilter;
        internal HashSet<object> HardDeleted { get; } = new(ReferenceEqualityComparer.Instance);

        protected AbpDbContext(DbContextOptions<TDbContext> options) : base(options)
        {
            var serviceProvider = options.FindExtension<CoreOptionsExtension>()?.ApplicationServiceProvider;
            _dataFilter = serviceProvider?.GetService<IDataFilter>();
            serviceProvider?.GetService<UnitOfWork>()?.DbContexts.Add(this);
        }

        void IHasHardDeletes.MarkHardDeleted(IEnumerable<object> entities)
        {
            foreach (var entity in entities) HardDeleted.Add(entity);
        }

        protected bool IsSoftDeleteFilterEnabled => _dataFilter?.IsEnabled<ISoftDelete>() ?? true;

        /// <summary>Reference members are optional columns, whatever the nullable annotations say.</summary>
        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
            => configurationBuilder.Conventions.Remove(typeof(NonNullableReferencePropertyConvention));

        /// <summary>Every entity class of the context's assembly is a table; only scalar members are columns; soft-deleted rows are filtered out.</summary>
        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            foreach (var type in typeof(TDbContext).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericType && typeof(IEntity).IsAssignableFrom(t)))
                builder.Entity(type);
            foreach (var clrType in builder.Model.GetEntityTypes().Select(x => x.ClrType).Where(t => !typeof(IEntity).IsAssignableFrom(t)).ToList())
                builder.Ignore(clrType);
            foreach (var clrType in builder.Model.GetEntityTypes().Select(x => x.ClrType).ToList())
            {
                var entity = builder.Entity(clrType);
                foreach (var property in clrType.GetProperties().Where(p => !IsColumn(p)))
                    entity.Ignore(property.Name);
                if (typeof(ISoftDelete).IsAssignableFrom(clrType))
                    typeof(AbpDbContext<TDbContext>).GetMethod(nameof(FilterSoftDeleted), BindingFlags.NonPublic | BindingFlags.Instance)!
                        .MakeGenericMethod(clrType).Invoke(this, [builder]);
            }
        }

        private static bool IsColumn(PropertyInfo property)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            return property.CanWrite && (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan));
        }

        private void FilterSoftDeleted<TEntity>(ModelBuilder builder) where TEntity : class, ISoftDelete
            => builder.Entity<TEntity>().HasQueryFilter(e => !IsSoftDeleteFilterEnabled || !e.IsDeleted);

        public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            ApplySoftDelete();
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            ApplySoftDelete();
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }

        /// <summary>A deleted ISoftDelete row is only marked, unless the filter is disabled or the delete was a hard one.</summary>
        private void ApplySoftDelete()
        {
            foreach (var entry in ChangeTracker.Entries<ISoftDelete>().Where(x => x.State == EntityState.Deleted).ToList())
            {
                if (!IsSoftDeleteFilterEnabled || HardDeleted.Remove(entry.Entity)) continue;
                entry.State = EntityState.Modified;
                entry.Property(nameof(ISoftDelete.IsDeleted)).CurrentValue = true;
            }
        }
    }

    public class EfCoreRepository<TDbContext, TEntity> : IRepository<TEntity>, IEfCoreRepository<TEntity>, ITransientDependency
        where TDbContext : DbContext where TEntity : class, IEntity
    {
        public EfCoreRepository(TDbContext dbContext)
        {
            DbContext = dbContext;
        }

        protected TDbContext DbContext { get; }
        protected DbSet<TEntity> DbSet => DbContext.Set<TEntity>();

        public Task<DbSet<TEntity>> GetDbSetAsync() => Task.FromResult(DbSet);
        public Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult<IQueryable<TEntity>>(DbSet);
        /// <summary>
        /// includeDetails is ignored in every read here, so no navigation is loaded; ABP loads
        /// details when it is true.
        /// </summary>
        public Task<List<TEntity>> GetListAsync(bool includeDetails = false) => DbSet.ToListAsync();
        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false) => DbSet.Where(predicate).ToListAsync();

        public async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true)
            => await DbSet.FirstOrDefaultAsync(predicate) ?? throw new EntityNotFoundException(typeof(TEntity), predicate);

        /// <summary>Every write saves at once; an empty Guid id gets a new one.</summary>
        public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false)
        {
            // The new Guid is random; ABP takes it from its Guid generator, which is sequential by
            // default.
            SetNewId(entity);
            DbSet.Add(entity);
            await DbContext.SaveChangesAsync();
            return entity;
        }

        public async Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false)
        {
            foreach (var entity in entities) SetNewId(entity);
            DbSet.AddRange(entities);
            await DbContext.SaveChangesAsync();
        }

        public async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false)
        {
            DbSet.Update(entity);
            await DbContext.SaveChangesAsync();
            return entity;
        }

        public async Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false)
        {
            DbSet.UpdateRange(entities);
            await DbContext.SaveChangesAsync();
        }

        public async Task DeleteAsync(TEntity entity, bool autoSave = false) => await DeleteManyAsync([entity]);

        /// <summary>
        /// autoSave is ignored, as in every write here; ABP leaves an unsaved write to the end of
        /// the unit of work.
        /// </summary>
        public async Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false)
        {
            DbSet.RemoveRange(entities.ToList());
            await DbContext.SaveChangesAsync();
        }

        public async Task HardDeleteAsync(IEnumerable<TEntity> entities)
        {
            var list = entities.ToList();
            if (DbContext is IHasHardDeletes hard) hard.MarkHardDeleted(list);
            await DeleteManyAsync(list);
        }

        private static void SetNewId(TEntity entity)
        {
            if (entity is Entity<Guid> withGuid && withGuid.Id == Guid.Empty) withGuid.Id = Guid.NewGuid();
        }
    }

    public class EfCoreRepository<TDbContext, TEntity, TKey>(TDbContext dbContext)
        : EfCoreRepository<TDbContext, TEntity>(dbContext), IRepository<TEntity, TKey>
        where TDbContext : DbContext where TEntity : class, IEntity<TKey>
    {
        public async Task<TEntity> GetAsync(TKey id, bool includeDetails = true)
            => await FindAsync(id, includeDetails) ?? throw new EntityNotFoundException(typeof(TEntity), id);

        public async Task<TEntity> FindAsync(TKey id, bool includeDetails = true) => await DbSet.FindAsync(id);

        public async Task DeleteAsync(TKey id, bool autoSave = false)
        {
            var entity = await FindAsync(id);
            if (entity != null) await DeleteAsync(entity);
        }
    }

    internal interface IHasHardDeletes
    {
        void MarkHardDeleted(IEnumerable<object> entities);
    }

    /// <summary>The default repository of any entity, on the application's one context.</summary>
    public class DefaultRepository<TEntity>(DbContext dbContext) : EfCoreRepository<DbContext, TEntity>(dbContext) where TEntity : class, IEntity;

    public class DefaultRepository<TEntity, TKey>(DbContext dbContext) : EfCoreRepository<DbContext, TEntity, TKey>(dbContext) where TEntity : class, IEntity<TKey>;
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpEfCoreServiceCollectionExtensions
    {
        /// <summary>Registers the context and a default repository for every entity of it.</summary>
        public static IServiceCollection AddAbpDbContext<TDbContext>(this IServiceCollection services, Action<IServiceProvider, DbContextOptionsBuilder> optionsAction)
            where TDbContext : AbpDbContext<TDbContext>
        {
            services.AddDbContext<TDbContext>(optionsAction);
            services.AddScoped<DbContext>(sp => sp.GetRequiredService<TDbContext>());
            // IRepository<> resolves for any entity type, not only for the entities of this
            // context as ABP's default repositories do.
            services.TryAddTransient(typeof(IRepository<>), typeof(DefaultRepository<>));
            services.TryAddTransient(typeof(IRepository<,>), typeof(DefaultRepository<,>));
            return services;
        }
    }
}

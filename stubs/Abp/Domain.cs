// Stand-in for ABP's domain layer (Volo.Abp.Ddd.Domain): entities, soft delete, repository contracts and their extensions.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Volo.Abp.Domain.Entities
{
    public interface IEntity { }

    public interface IEntity<TKey> : IEntity
    {
        TKey Id { get; }
    }

    public abstract class Entity<TKey> : IEntity<TKey>
    {
        /// <summary>
        /// Id has a public setter here; ABP's Entity&lt;TKey&gt; sets it only through a protected
        /// setter.
        /// </summary>
        public virtual TKey Id { get; set; }
    }

    public abstract class AggregateRoot<TKey> : Entity<TKey> { }

    /// <summary>
    /// Only IsDeleted is kept; ABP's class also holds creation, modification and deletion times and
    /// user ids.
    /// </summary>
    public abstract class FullAuditedAggregateRoot<TKey> : AggregateRoot<TKey>, ISoftDelete
    {
        public virtual bool IsDeleted { get; set; }
    }

    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(Type entityType, object id)
            : base($"There is no such an entity. Entity type: {entityType.FullName}, id: {id}") { }
    }
}

namespace Volo.Abp.Domain.Repositories
{
    using Volo.Abp.Domain.Entities;

    public interface IRepository<TEntity> where TEntity : class, IEntity
    {
        Task<IQueryable<TEntity>> GetQueryableAsync();
        Task<List<TEntity>> GetListAsync(bool includeDetails = false);
        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false);
        Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true);
        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false);
        Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false);
        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false);
        Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false);
        Task DeleteAsync(TEntity entity, bool autoSave = false);
        Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false);
    }

    public interface IRepository<TEntity, TKey> : IRepository<TEntity> where TEntity : class, IEntity<TKey>
    {
        Task<TEntity> GetAsync(TKey id, bool includeDetails = true);
        Task<TEntity> FindAsync(TKey id, bool includeDetails = true);
        Task DeleteAsync(TKey id, bool autoSave = false);
    }

    /// <summary>What the extensions below need from a repository backed by EF Core.</summary>
    public interface IEfCoreRepository<TEntity> where TEntity : class, IEntity
    {
        Task<DbSet<TEntity>> GetDbSetAsync();
        Task HardDeleteAsync(IEnumerable<TEntity> entities);
    }

    public static class RepositoryExtensions
    {
        public static async Task<TEntity> FirstOrDefaultAsync<TEntity>(this IRepository<TEntity> repository, Expression<Func<TEntity, bool>> predicate)
            where TEntity : class, IEntity
            => (await repository.GetQueryableAsync()).FirstOrDefault(predicate);

        public static Task<DbSet<TEntity>> GetDbSetAsync<TEntity>(this IRepository<TEntity> repository) where TEntity : class, IEntity
            => ((IEfCoreRepository<TEntity>)repository).GetDbSetAsync();

        /// <summary>Removes the rows for good, past soft delete.</summary>
        public static Task HardDeleteAsync<TEntity>(this IRepository<TEntity> repository, IEnumerable<TEntity> entities)
            where TEntity : class, IEntity, ISoftDelete
            => ((IEfCoreRepository<TEntity>)repository).HardDeleteAsync(entities);
    }
}

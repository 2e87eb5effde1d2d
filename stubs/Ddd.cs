// Stand-in for ABP's DDD domain and EF Core packages: entities, repositories and an EF Core repository that saves at once.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;

namespace Volo.Abp.Domain.Entities
{
    public abstract class Entity<TKey>
    {
        public virtual TKey Id { get; protected set; }
    }

    public class EntityNotFoundException(Type type, object id) : AbpException($"No {type.Name} {id}.");
}

namespace Volo.Abp.Domain.Repositories
{
    public class AsyncQueryableExecuter
    {
        public Task<T> FirstOrDefaultAsync<T>(IQueryable<T> queryable) => queryable.FirstOrDefaultAsync();
    }

    public interface IRepository<TEntity, TKey>
    {
        AsyncQueryableExecuter AsyncExecuter { get; }
        Task<IQueryable<TEntity>> WithDetailsAsync();
        Task<TEntity> GetAsync(TKey id);
        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate = null);
        Task<TEntity> InsertAsync(TEntity entity);
        Task<TEntity> UpdateAsync(TEntity entity);
        Task DeleteAsync(TKey id);
    }

    public abstract class EfCoreRepository<TEntity, TKey>(DbContext dbContext)
        : IRepository<TEntity, TKey>, ITransientDependency where TEntity : Entity<TKey>
    {
        public AsyncQueryableExecuter AsyncExecuter { get; } = new();

        public Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult<IQueryable<TEntity>>(dbContext.Set<TEntity>());

        public virtual Task<IQueryable<TEntity>> WithDetailsAsync() => GetQueryableAsync();

        public async Task<TEntity> GetAsync(TKey id) =>
            await (await WithDetailsAsync()).FirstOrDefaultAsync(e => e.Id.Equals(id)) ?? throw new EntityNotFoundException(typeof(TEntity), id);

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate = null) =>
            dbContext.Set<TEntity>().Where(predicate ?? (e => true)).ToListAsync();

        public Task<TEntity> InsertAsync(TEntity entity) => SaveAsync(dbContext.Add(entity).Entity);

        public Task<TEntity> UpdateAsync(TEntity entity) => SaveAsync(dbContext.Update(entity).Entity);

        /// <summary>
        /// In this stub, a missing id throws EntityNotFoundException, unlike ABP's DeleteAsync by
        /// id, which returns without error.
        /// </summary>
        public async Task DeleteAsync(TKey id) => await SaveAsync(dbContext.Remove(await GetAsync(id)).Entity);

        private async Task<TEntity> SaveAsync(TEntity entity)
        {
            await dbContext.SaveChangesAsync();
            return entity;
        }
    }
}

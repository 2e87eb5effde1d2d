// Stand-in for ABP's DDD application packages: application services, the CRUD base with its policy checks, and DTOs.
using System.Linq.Dynamic.Core;
using AutoMapper;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Users;

namespace Volo.Abp.Application
{
    public class AbpDddApplicationModule : Modularity.AbpModule;
}

namespace Volo.Abp.Application.Dtos
{
    public record EntityDto<TKey>
    {
        public TKey Id { get; set; }
    }

    public record ListResultDto<T>(IReadOnlyList<T> Items);

    public record PagedResultDto<T>(long TotalCount, IReadOnlyList<T> Items) : ListResultDto<T>(Items);

    public record PagedAndSortedResultRequestDto
    {
        public string Sorting { get; set; }
        public int SkipCount { get; set; }
        public int MaxResultCount { get; set; } = 10;
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService;

    public record CurrentTenant(Guid? Id = null);

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; }
        /// <summary>
        /// In this stub, LocalizationResource and ObjectMapperContext are only stored, unlike ABP,
        /// which uses them to choose the localizer and the object mapper.
        /// </summary>
        protected Type LocalizationResource { get; set; }
        protected Type ObjectMapperContext { get; set; }
        protected IMapper ObjectMapper => LazyServiceProvider.LazyGetRequiredService<IMapper>();
        protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();
        /// <summary>
        /// In this stub, the tenant is a fixed one with a null Id, unlike ABP, which reads the
        /// current tenant from the ambient context.
        /// </summary>
        protected CurrentTenant CurrentTenant { get; } = new();
        protected ILogger Logger => LazyServiceProvider.LazyGetRequiredService<ILoggerFactory>().CreateLogger(GetType().FullName);
    }

    public abstract class CrudAppService<TEntity, TGetOutputDto, TKey, TGetListInput, TCreateInput, TUpdateInput>(
        IRepository<TEntity, TKey> repository) : ApplicationService where TGetListInput : PagedAndSortedResultRequestDto
    {
        protected virtual string GetPolicyName { get; set; }
        protected virtual string GetListPolicyName { get; set; }
        protected virtual string CreatePolicyName { get; set; }
        protected virtual string UpdatePolicyName { get; set; }
        protected virtual string DeletePolicyName { get; set; }

        public virtual async Task<TGetOutputDto> GetAsync(TKey id) => await MapToGetOutputDtoAsync(await Authorized(GetPolicyName).GetAsync(id));

        public virtual async Task<PagedResultDto<TGetOutputDto>> GetListAsync(TGetListInput input)
        {
            Authorized(GetListPolicyName);
            var query = await CreateFilteredQueryAsync(input);
            var page = (input.Sorting.IsNullOrWhiteSpace() ? query : query.OrderBy(input.Sorting)).Skip(input.SkipCount).Take(input.MaxResultCount);
            return new PagedResultDto<TGetOutputDto>(query.Count(), await MapToGetListOutputDtosAsync(page.ToList()));
        }

        public virtual async Task<TGetOutputDto> CreateAsync(TCreateInput input) =>
            await MapToGetOutputDtoAsync(await Authorized(CreatePolicyName).InsertAsync(ObjectMapper.Map<TCreateInput, TEntity>(input)));

        public virtual async Task<TGetOutputDto> UpdateAsync(TKey id, TUpdateInput input) =>
            await MapToGetOutputDtoAsync(await repository.UpdateAsync(ObjectMapper.Map(input, await Authorized(UpdatePolicyName).GetAsync(id))));

        public virtual Task DeleteAsync(TKey id) => Authorized(DeletePolicyName).DeleteAsync(id);

        protected virtual Task<IQueryable<TEntity>> CreateFilteredQueryAsync(TGetListInput input) => repository.WithDetailsAsync();

        protected virtual Task<TGetOutputDto> MapToGetOutputDtoAsync(TEntity entity) => Task.FromResult(ObjectMapper.Map<TEntity, TGetOutputDto>(entity));

        protected virtual Task<List<TGetOutputDto>> MapToGetListOutputDtosAsync(List<TEntity> entities) =>
            Task.FromResult(ObjectMapper.Map<List<TEntity>, List<TGetOutputDto>>(entities));

        protected Task CheckPolicyAsync(string policyName) => Task.FromResult(Authorized(policyName));

        /// <summary>
        /// In this stub, any signed-in user passes a named policy, unlike ABP, which asks its
        /// authorization service whether that policy is granted.
        /// </summary>
        private IRepository<TEntity, TKey> Authorized(string policyName) =>
            policyName == null || CurrentUser.Id != null ? repository : throw new Authorization.AbpAuthorizationException($"Sign in for {policyName}.");
    }
}

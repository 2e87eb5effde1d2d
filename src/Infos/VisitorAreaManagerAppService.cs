/*
 * Manages which users are managers of which visitor areas on ABP's CrudAppService, with the
 * permission names set below. Paged listing loads manager records with their details and filters
 * them by area and user name. Two extra reads use the identity user repository. One lists the
 * users who are not yet managers of a given area, and the other returns one user's details.
 */
using Zalvotia.Ics.Visitor.Infos.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;

namespace Zalvotia.Ics.Visitor.Infos
{
    public class VisitorAreaManagerAppService : CrudAppService<
            VisitorAreaManager,
            VisitorAreaManagerDto,
            Guid,
            VisitorAreaManagerGetListInput,
            CreateVisitorAreaManagerDto,
            UpdateVisitorAreaManagerDto>, IVisitorAreaManagerAppService
    {
        private readonly IVisitorAreaManagerRepository _repository;
        /// <summary>
        /// Resolved through LazyServiceProvider on access, not the constructor; GetRequiredService
        /// throws if no such repository is registered.
        /// </summary>
        private IIdentityUserRepository UserRepository => LazyServiceProvider.GetRequiredService<IIdentityUserRepository>();
        protected override string GetPolicyName { get; set; } = "Ics.Visitor.VisitorAreaManager";
        protected override string GetListPolicyName { get; set; } = "Ics.Visitor.VisitorAreaManager";
        protected override string CreatePolicyName { get; set; } = "Ics.Visitor.VisitorAreaManager.Create";
        protected override string UpdatePolicyName { get; set; } = "Ics.Visitor.VisitorAreaManager.Update";
        protected override string DeletePolicyName { get; set; } = "Ics.Visitor.VisitorAreaManager.Delete";

        public VisitorAreaManagerAppService(IVisitorAreaManagerRepository repository) : base(repository)
        {
            _repository = repository;
        }

        protected override async Task<IQueryable<VisitorAreaManager>> CreateFilteredQueryAsync(VisitorAreaManagerGetListInput input)
        {
            // Starts from WithDetailsAsync instead of the base query, so related data comes with
            // each manager. Filter is an exact user name match, applied whenever it is not null.
            return (await _repository.WithDetailsAsync())
                .WhereIf(input.AreaId.HasValue, x => x.AreaId == input.AreaId)
                 .WhereIf(input.Filter != null, x => x.UserName == input.Filter);
        }

        public virtual async Task<ListResultDto<IdentityUserDto>> GetAllUsersAsync(Guid areaId)
        {
            // Custom methods check the list permission themselves, since only the built-in CRUD
            // operations do it for them.
            await CheckPolicyAsync(GetListPolicyName);
            var list = await _repository.GetListAsync(x => x.AreaId == areaId);
            var managerUserIds = list.Select(x => x.UserId).ToList();

            // Loads every user, then drops in memory those whose Id is among the area's manager
            // user ids. For example, with managers A and B and users A, B and C, only C is
            // returned.
            var users = (await UserRepository.GetListAsync(maxResultCount: int.MaxValue)).Where(d => !managerUserIds.Contains(d.Id)).ToList();

            return new ListResultDto<IdentityUserDto>(
                ObjectMapper.Map<List<IdentityUser>, List<IdentityUserDto>>(users)
               );
        }

        public virtual async Task<IdentityUserDto> GetUserAsync(Guid userId)
        {
            await CheckPolicyAsync(GetPolicyName);
            // includeDetails loads the user's related data before mapping. A missing id makes
            // GetAsync throw instead of returning null.
            var user = await UserRepository.GetAsync(userId, includeDetails: true);
            return ObjectMapper.Map<IdentityUser, IdentityUserDto>(user);
        }

    }
}

/*
 * Serves create, read, update and delete of doors belonging to visitor areas on ABP's
 * CrudAppService, with the permission names set below. Paged listing loads doors with their
 * details and filters them by area and name. GetListAllAsync returns every door of one area in a
 * single unpaged list.
 */
using Zalvotia.Ics.Visitor.Infos.Dtos;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Visitor.Infos
{
    public class VisitorDoorAppService : CrudAppService<
            VisitorDoor,
            VisitorDoorDto,
            Guid,
            VisitorDoorGetListInput,
            CreateVisitorDoorDto,
            UpdateVisitorDoorDto>, IVisitorDoorAppService
    {
        private readonly IVisitorDoorRepository _repository;
        protected override string GetListPolicyName { get; set; } = "Ics.Visitor.VisitorDoor";
        protected override string CreatePolicyName { get; set; } = "Ics.Visitor.VisitorDoor.Create";
        protected override string UpdatePolicyName { get; set; } = "Ics.Visitor.VisitorDoor.Update";
        protected override string DeletePolicyName { get; set; } = "Ics.Visitor.VisitorDoor.Delete";

        public VisitorDoorAppService(IVisitorDoorRepository repository) : base(repository)
        {
            _repository = repository;
        }

        protected override async Task<IQueryable<VisitorDoor>> CreateFilteredQueryAsync(VisitorDoorGetListInput input)
        {
            // Name and Filter both test the door name as a substring, so when both are given a
            // door must contain each. For example, Name "Gate" with Filter "North" keeps "North
            // Gate" but drops "Gate 2".
            return (await _repository.WithDetailsAsync())
                .WhereIf(input.AreaId.HasValue, x => x.AreaId == input.AreaId)
                .WhereIf(!input.Name.IsNullOrWhiteSpace(), x => x.Name.Contains(input.Name))
                .WhereIf(!input.Filter.IsNullOrWhiteSpace(), x => x.Name.Contains(input.Filter));
        }

        public virtual async Task<ListResultDto<VisitorDoorDto>> GetListAllAsync(Guid areaId)
        {
            // Only the area predicate applies here; the list filters, sorting and paging do not.
            var data = await _repository.GetListAsync(_ => _.AreaId == areaId);

            return new ListResultDto<VisitorDoorDto>(await MapToGetListOutputDtosAsync(data));
        }


    }
}

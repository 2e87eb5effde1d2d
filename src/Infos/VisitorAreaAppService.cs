/*
 * Serves create, read, update and delete of visitor areas on ABP's CrudAppService, which runs each
 * operation through the repository, checks the permission names set below and maps entities to
 * VisitorAreaDto. Paged listing goes through the filtered query override. GetListAllAsync returns
 * every area in one unpaged list.
 */
using Zalvotia.Ics.Visitor.Infos.Dtos;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Linq.Dynamic.Core;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using System.Linq.Expressions;

namespace Zalvotia.Ics.Visitor.Infos
{
    public class VisitorAreaAppService : CrudAppService<
            VisitorArea,
            VisitorAreaDto,
            Guid,
            VisitorAreaGetListInput,
            CreateUpdateVisitorAreaDto,
            CreateUpdateVisitorAreaDto>, IVisitorAreaAppService
    {
        private readonly IVisitorAreaRepository _repository;
        /// <summary>
        /// Get and list share one permission name, while create, update and delete each need their
        /// own child permission.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "Ics.Visitor.VisitorArea";
        protected override string GetListPolicyName { get; set; } = "Ics.Visitor.VisitorArea";
        protected override string CreatePolicyName { get; set; } = "Ics.Visitor.VisitorArea.Create";
        protected override string UpdatePolicyName { get; set; } = "Ics.Visitor.VisitorArea.Update";
        protected override string DeletePolicyName { get; set; } = "Ics.Visitor.VisitorArea.Delete";

        public VisitorAreaAppService(IVisitorAreaRepository repository) : base(repository)
        {
            _repository = repository;

        }

        protected override async Task<IQueryable<VisitorArea>> CreateFilteredQueryAsync(VisitorAreaGetListInput input)
        {
            // Each WhereIf adds its condition only when that input is set, and the conditions
            // combine with AND. A blank or whitespace Name skips the name test; otherwise it is a
            // substring match. Remark is an exact match, so an empty string still filters for an
            // empty remark.
            return (await base.CreateFilteredQueryAsync(input))
                .WhereIf(!input.Name.IsNullOrWhiteSpace(), x => x.Name.Contains(input.Name))
                .WhereIf(input.OrderNum.HasValue, x => x.OrderNum == input.OrderNum)
                .WhereIf(input.Remark != null, x => x.Remark == input.Remark);
        }

        public virtual async Task<ListResultDto<VisitorAreaDto>> GetListAllAsync()
        {
            // Reads every area with none of the list filters, sorting or paging.
            var data = await _repository.GetListAsync();

            return new ListResultDto<VisitorAreaDto>(await MapToGetListOutputDtosAsync(data));
        }
    }
}

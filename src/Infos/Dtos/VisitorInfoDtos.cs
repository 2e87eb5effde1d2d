/*
 * Request and response records for areas, doors and area managers. Output records take a settable
 * Id from EntityDto. Each GetListInput adds optional filters to the inherited Sorting, SkipCount
 * and MaxResultCount paging fields, and MaxResultCount defaults to 10 results.
 */
using Volo.Abp.Application.Dtos;

namespace Zalvotia.Ics.Visitor.Infos.Dtos;

public record VisitorAreaDto(string Name, int OrderNum, string Remark) : EntityDto<Guid>;

public record CreateUpdateVisitorAreaDto(string Name, int OrderNum, string Remark);

public record VisitorAreaGetListInput(string Name, int? OrderNum, string Remark) : PagedAndSortedResultRequestDto;

public record VisitorDoorDto(Guid AreaId, string Name) : EntityDto<Guid>;

public record CreateVisitorDoorDto(Guid AreaId, string Name);

public record UpdateVisitorDoorDto(Guid AreaId, string Name);

public record VisitorDoorGetListInput(Guid? AreaId, string Name, string Filter) : PagedAndSortedResultRequestDto;

/// <summary>
/// UserName travels with UserId, so the manager's name is kept on the link itself.
/// </summary>
public record VisitorAreaManagerDto(Guid AreaId, Guid UserId, string UserName) : EntityDto<Guid>;

public record CreateVisitorAreaManagerDto(Guid AreaId, Guid UserId, string UserName);

public record UpdateVisitorAreaManagerDto(Guid AreaId, Guid UserId, string UserName);

public record VisitorAreaManagerGetListInput(Guid? AreaId, string Filter) : PagedAndSortedResultRequestDto;

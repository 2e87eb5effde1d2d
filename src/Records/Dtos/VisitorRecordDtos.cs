/*
 * Records for visitor entries: the full output, a create input with no time or check fields,
 * update and check inputs carrying only CheckState, and a list input filtering by door, time
 * range, visitor details, check state, checker and OpenId.
 */
using Volo.Abp.Application.Dtos;

namespace Zalvotia.Ics.Visitor.Records.Dtos;

public record VisitorRecordDto(
    Guid DoorId, DateTime RecordTime, string CardNumber, string Name, string PhoneNumber, string RecordContent,
    int CheckState, Guid? CheckUserId, DateTime? CheckTime, string WxOpenId) : EntityDto<Guid>;

public record CreateVisitorRecordDto(Guid DoorId, string CardNumber, string Name, string PhoneNumber, string RecordContent, string WxOpenId);

public record UpdateVisitorRecordDto(int CheckState);

public record CheckVisitorRecordDto(int CheckState);

public record VisitorRecordGetListInput(
    Guid? DoorId, DateTime? StartTime, DateTime? EndTime, string CardNumber, string Name, string PhoneNumber,
    int? CheckState, Guid? CheckUserId, string WxOpenId) : PagedAndSortedResultRequestDto;

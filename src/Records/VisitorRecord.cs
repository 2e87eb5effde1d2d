/*
 * The visit record entity holds a door, the visitor's card, name, phone and content, a check state
 * with the checker and check time, and an OpenId. Its repository and service interfaces follow it.
 */
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Zalvotia.Ics.Visitor.Infos;

namespace Zalvotia.Ics.Visitor.Records;

public class VisitorRecord : Entity<Guid>
{
    public Guid DoorId { get; set; }
    public VisitorDoor Door { get; set; }
    public DateTime RecordTime { get; set; }
    public string CardNumber { get; set; }
    public string Name { get; set; }
    public string PhoneNumber { get; set; }
    public string RecordContent { get; set; }
    public int CheckState { get; set; }
    public Guid? CheckUserId { get; set; }
    public DateTime? CheckTime { get; set; }
    public string WxOpenId { get; set; }
    /// <summary>
    /// Local time, not UTC, taken when the object is constructed.
    /// </summary>
    public DateTime CreationTime { get; set; } = DateTime.Now;
}

public interface IVisitorRecordRepository : IRepository<VisitorRecord, Guid>;

public interface IVisitorPublishAppService : IApplicationService;

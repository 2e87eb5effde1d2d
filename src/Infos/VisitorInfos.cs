/*
 * Entities for visitor areas, their doors and the users who manage an area, each keyed by a Guid,
 * plus repository interfaces and empty application-service interfaces. A door and a manager point
 * at their area by AreaId. Only the door has an Area navigation, which EF Core fills when the
 * repository includes it.
 */
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Visitor.Infos;

public class VisitorArea : Entity<Guid>
{
    public string Name { get; set; }
    public int OrderNum { get; set; }
    public string Remark { get; set; }
}

public class VisitorDoor : Entity<Guid>
{
    public Guid AreaId { get; set; }
    public VisitorArea Area { get; set; }
    public string Name { get; set; }
}

public class VisitorAreaManager : Entity<Guid>
{
    public Guid AreaId { get; set; }
    public Guid UserId { get; set; }
    public string UserName { get; set; }
}

public interface IVisitorAreaRepository : IRepository<VisitorArea, Guid>;

public interface IVisitorDoorRepository : IRepository<VisitorDoor, Guid>;

public interface IVisitorAreaManagerRepository : IRepository<VisitorAreaManager, Guid>;

public interface IVisitorAreaAppService : IApplicationService;

public interface IVisitorDoorAppService : IApplicationService;

public interface IVisitorAreaManagerAppService : IApplicationService;

/*
 * Maps the four visitor entities to tables through one EF Core context and gives each entity its
 * repository. The door and record repositories override WithDetailsAsync to load related rows: a
 * door's Area, and a record's Door with that door's Area.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Zalvotia.Ics.Visitor.Infos;
using Zalvotia.Ics.Visitor.Records;

namespace Zalvotia.Ics.Visitor.EntityFrameworkCore;

public class VisitorDbContext(DbContextOptions<VisitorDbContext> options) : DbContext(options)
{
    public DbSet<VisitorArea> VisitorAreas { get; set; }
    public DbSet<VisitorDoor> VisitorDoors { get; set; }
    public DbSet<VisitorAreaManager> VisitorAreaManagers { get; set; }
    public DbSet<VisitorRecord> VisitorRecords { get; set; }
}

public class EfCoreVisitorAreaRepository(VisitorDbContext dbContext) : EfCoreRepository<VisitorArea, Guid>(dbContext), IVisitorAreaRepository;

public class EfCoreVisitorDoorRepository(VisitorDbContext dbContext) : EfCoreRepository<VisitorDoor, Guid>(dbContext), IVisitorDoorRepository
{
    public override async Task<IQueryable<VisitorDoor>> WithDetailsAsync() => (await GetQueryableAsync()).Include(x => x.Area);
}

public class EfCoreVisitorAreaManagerRepository(VisitorDbContext dbContext) : EfCoreRepository<VisitorAreaManager, Guid>(dbContext), IVisitorAreaManagerRepository;

public class EfCoreVisitorRecordRepository(VisitorDbContext dbContext) : EfCoreRepository<VisitorRecord, Guid>(dbContext), IVisitorRecordRepository
{
    /// <summary>
    /// GetAsync and the default CRUD list query both start from WithDetailsAsync, so a record
    /// fetched either way carries Door.Area.
    /// </summary>
    public override async Task<IQueryable<VisitorRecord>> WithDetailsAsync() =>
        (await GetQueryableAsync()).Include(x => x.Door).ThenInclude(x => x.Area);
}

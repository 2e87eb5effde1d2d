/*
 * Starts the web host: modules register services, the built app initialises them, the SQLite
 * schema is created from the model if missing, and application services are mapped as controllers.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Modularity;
using Zalvotia.Ics.Visitor;
using Zalvotia.Ics.Visitor.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);
var abp = await builder.Services.AddApplicationAsync<VisitorHttpApiHostModule>();
var app = builder.Build();
await abp.InitializeAsync(app.Services);
using (var scope = app.Services.CreateScope())
{
    // A scope is needed because AddDbContext registers the context as scoped.
    scope.ServiceProvider.GetRequiredService<VisitorDbContext>().Database.EnsureCreated();
}
app.MapControllers();
app.Run();

[DependsOn(typeof(VisitorApplicationModule), typeof(AbpAspNetCoreMvcModule))]
public class VisitorHttpApiHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context) =>
        context.Services.AddDbContext<VisitorDbContext>(options =>
            options.UseSqlite(context.Services.GetConfiguration().GetConnectionString("Default")));
}

using Zalvotia.Ics.MessageCenter;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Identity;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Visitor;

[DependsOn(
    typeof(VisitorDomainModule),
    typeof(VisitorApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule),
    typeof(AbpIdentityApplicationModule))]
[DependsOn(
    typeof(MessageCenterDomainSharedModule))]
public class VisitorApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAutoMapperObjectMapper<VisitorApplicationModule>();

        // validate: true asserts all maps in this assembly when the maps are built, so an input member
        // with nowhere to go throws rather than being dropped.
        Configure<AbpAutoMapperOptions>(options => { options.AddMaps<VisitorApplicationModule>(validate: true); });
    }
}

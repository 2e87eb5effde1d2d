/*
 * Empty ABP module classes and an empty localization resource type; they register no services and
 * hold no configuration.
 */
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Visitor
{
    public class VisitorDomainModule : AbpModule;

    public class VisitorApplicationContractsModule : AbpModule;
}

namespace Zalvotia.Ics.Visitor.Localization
{
    public class VisitorResource;
}

namespace Zalvotia.Ics.MessageCenter
{
    public class MessageCenterDomainSharedModule : AbpModule;
}

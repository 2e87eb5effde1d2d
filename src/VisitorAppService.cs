/*
 * Base class for visitor application services; it sets localization to VisitorResource and object
 * mapping to this module's maps.
 */
using Zalvotia.Ics.Visitor.Localization;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Visitor;

public abstract class VisitorAppService : ApplicationService
{
    protected VisitorAppService()
    {
        LocalizationResource = typeof(VisitorResource);
        ObjectMapperContext = typeof(VisitorApplicationModule);
    }
}

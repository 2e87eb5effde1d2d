// Stand-in for ABP's ASP.NET Core MVC module: serves each application service as a controller at api/app/<service>.
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Volo.Abp.Application.Services;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;

namespace Volo.Abp.AspNetCore.Mvc;

public class AbpAspNetCoreMvcModule : Modularity.AbpModule
{
    public override void ConfigureServices(Modularity.ServiceConfigurationContext context)
    {
        var services = context.Services.AddHttpContextAccessor().AddSingleton<IControllerActivator, AppServiceControllerActivator>();
        services.AddControllers(options =>
        {
            options.Conventions.Add(new AppServiceConvention());
            options.Filters.Add(new AbpExceptionFilter());
        }).ConfigureApplicationPartManager(manager => manager.FeatureProviders.Add(new AppServiceControllerFeatureProvider(services)));
    }
}

public class AppServiceControllerFeatureProvider(IServiceCollection services) : IApplicationFeatureProvider<ControllerFeature>
{
    public void PopulateFeature(IEnumerable<ApplicationPart> parts, ControllerFeature feature)
    {
        foreach (var type in services.Select(d => d.ServiceType).Where(t => !t.IsAbstract && t.IsAssignableTo(typeof(IApplicationService))))
        {
            feature.Controllers.Add(type.GetTypeInfo());
        }
    }
}

public class AppServiceControllerActivator : IControllerActivator
{
    public object Create(ControllerContext context)
    {
        var provider = context.HttpContext.RequestServices;
        var service = (ApplicationService)provider.GetRequiredService(context.ActionDescriptor.ControllerTypeInfo);
        service.LazyServiceProvider = provider.GetRequiredService<IAbpLazyServiceProvider>();
        return service;
    }

    public void Release(ControllerContext context, object controller) { }
}

public class AbpExceptionFilter : IExceptionFilter
{
    /// <summary>
    /// In this stub, every authorization failure gives 401, unlike ABP, which answers 403 to a
    /// signed-in user. Other exceptions get no result and stay unhandled, instead of getting ABP's
    /// error response.
    /// </summary>
    public void OnException(ExceptionContext context) => context.Result = context.Exception switch
    {
        EntityNotFoundException => new NotFoundObjectResult(context.Exception.Message),
        AbpAuthorizationException => new UnauthorizedObjectResult(context.Exception.Message),
        _ => null
    };
}

public class AppServiceConvention : IApplicationModelConvention
{
    private static readonly Dictionary<string, string> Verbs = new() { ["Get"] = "GET", ["Create"] = "POST", ["Update"] = "PUT", ["Delete"] = "DELETE" };

    public void Apply(ApplicationModel application)
    {
        foreach (var action in application.Controllers.SelectMany(c => c.Actions))
        {
            var name = action.ActionMethod.Name.RemovePostFix("Async");
            // In this stub, only the Get, Create, Update and Delete prefixes are known, so any
            // other method name makes First throw when the routes are built. ABP knows more
            // prefixes and falls back to POST.
            var verb = Verbs.Keys.First(name.StartsWith);
            var route = "api/app/" + action.Controller.ControllerType.Name.RemovePostFix("AppService").ToKebabCase();
            route += name == "GetList" || name == verb ? "" : "/" + name[verb.Length..].ToKebabCase();
            List<string> queryNames = [];
            foreach (var parameter in action.Parameters)
            {
                if (parameter.Name == "id")
                {
                    route += "/{id}";
                }
                else if (!parameter.ParameterType.IsClass || parameter.ParameterType == typeof(string))
                {
                    queryNames.Add(parameter.Name);
                }
                else if (verb is "Create" or "Update")
                {
                    parameter.BindingInfo = new BindingInfo { BindingSource = BindingSource.Body };
                }
            }
            action.Selectors.Clear();
            action.Selectors.Add(new SelectorModel
            {
                AttributeRouteModel = new AttributeRouteModel(new RouteAttribute(route)),
                ActionConstraints = { new HttpMethodActionConstraint([Verbs[verb]]), new QueryParametersConstraint(queryNames) }
            });
        }
    }
}

// Tells overloads apart: all of an action's query parameters must be sent; the one with most wins.
public class QueryParametersConstraint(List<string> names) : IActionConstraint
{
    public int Order => -names.Count;

    public bool Accept(ActionConstraintContext context) => names.All(context.RouteContext.HttpContext.Request.Query.ContainsKey);
}

// Stand-in for ABP's AutoMapper integration: the object mapper is AutoMapper's, built at start so that a bad map stops it.
using AutoMapper;
using AutoMapper.Internal;
using Microsoft.Extensions.Options;

namespace Volo.Abp.AutoMapper;

public class AbpAutoMapperOptions
{
    private readonly Dictionary<Type, bool> _profiles = [];

    public void AddMaps<TModule>(bool validate = false) =>
        typeof(TModule).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Profile))).ToList().ForEach(t => _profiles[t] = validate);

    public IMapper CreateMapper()
    {
        var configuration = new MapperConfiguration(c => c.AddProfiles(_profiles.Keys.Select(t => (Profile)Activator.CreateInstance(t))));
        foreach (var profile in _profiles.Where(p => p.Value))
        {
            configuration.Internal().AssertConfigurationIsValid(profile.Key.FullName);
        }
        return configuration.CreateMapper();
    }
}

public class AbpAutoMapperModule : Modularity.AbpModule
{
    public override void OnApplicationInitialization(ApplicationInitializationContext context) => context.ServiceProvider.GetRequiredService<IMapper>();
}

public static class AbpAutoMapperServiceCollectionExtensions
{
    /// <summary>
    /// In this stub, TContext is ignored and one IMapper singleton is registered, unlike ABP, which
    /// registers an object mapper for that context.
    /// </summary>
    public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services) =>
        services.AddSingleton(provider => provider.GetRequiredService<IOptions<AbpAutoMapperOptions>>().Value.CreateMapper());
}

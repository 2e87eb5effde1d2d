// Stand-in for ABP's identity module (a sign-in service): the users are read from configuration Identity:Users.
using AutoMapper;
using Volo.Abp.AutoMapper;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Identity;

namespace Volo.Abp.Identity
{
    public class IdentityUser : Entity<Guid>
    {
        public string UserName { get; set; }
        public string Name { get; set; }
        public Dictionary<string, object> ExtraProperties { get; set; } = [];
    }

    public record IdentityUserDto(string UserName, string Name, Dictionary<string, object> ExtraProperties) : Application.Dtos.EntityDto<Guid>;

    public interface IIdentityUserRepository
    {
        Task<List<IdentityUser>> GetListAsync(int maxResultCount);
        Task<IdentityUser> GetAsync(Guid id, bool includeDetails = true);
    }

    public class IdentityUserRepository(IConfiguration configuration) : IIdentityUserRepository, DependencyInjection.ITransientDependency
    {
        private List<IdentityUser> Users => configuration.GetSection("Identity:Users").Get<List<IdentityUser>>(o => o.BindNonPublicProperties = true);

        public Task<List<IdentityUser>> GetListAsync(int maxResultCount) => Task.FromResult(Users.Take(maxResultCount).ToList());

        public Task<IdentityUser> GetAsync(Guid id, bool includeDetails) =>
            Task.FromResult(Users.Find(u => u.Id == id) ?? throw new EntityNotFoundException(typeof(IdentityUser), id));
    }

    public class AbpIdentityApplicationModule : Modularity.AbpModule
    {
        public override void ConfigureServices(Modularity.ServiceConfigurationContext context) =>
            Configure<AbpAutoMapperOptions>(options => options.AddMaps<AbpIdentityApplicationModule>());
    }

    public class AbpIdentityApplicationAutoMapperProfile : Profile
    {
        public AbpIdentityApplicationAutoMapperProfile() => CreateMap<IdentityUser, IdentityUserDto>();
    }
}

namespace Volo.Abp.Data
{
    public static class HasExtraPropertiesExtensions
    {
        public static bool HasProperty(this IdentityUser source, string name) => source.ExtraProperties.ContainsKey(name);

        /// <summary>
        /// In this stub, a missing name throws KeyNotFoundException and the value is only cast,
        /// unlike ABP's GetProperty, which returns the default and converts primitive values.
        /// </summary>
        public static T GetProperty<T>(this IdentityUser source, string name) => (T)source.ExtraProperties[name];
    }
}

// Stand-in for ABP's JSON, authorization, current user (header X-User-Id) and distributed event bus, which logs
// each event in place of the broker and the centre that sends WeChat template messages.
using Volo.Abp.DependencyInjection;
using Volo.Abp.Json;

namespace Volo.Abp.Json
{
    public interface IJsonSerializer
    {
        string Serialize(object obj);
    }

    public class SystemTextJsonSerializer : IJsonSerializer, ITransientDependency
    {
        public string Serialize(object obj) => System.Text.Json.JsonSerializer.Serialize(obj);
    }
}

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException(string message) : AbpException(message);
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        Guid? Id { get; }
    }

    public class HttpHeaderCurrentUser(IHttpContextAccessor accessor) : ICurrentUser, ITransientDependency
    {
        public Guid? Id => Guid.TryParse(accessor.HttpContext?.Request.Headers["X-User-Id"], out var id) ? id : null;
    }
}

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete);
    }

    public class LoggingDistributedEventBus(ILogger<LoggingDistributedEventBus> logger, IJsonSerializer json) : IDistributedEventBus, ITransientDependency
    {
        public Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete)
        {
            logger.LogInformation("Published {EventType}: {EventJson}", typeof(TEvent).FullName, json.Serialize(eventData));
            return Task.CompletedTask;
        }
    }
}

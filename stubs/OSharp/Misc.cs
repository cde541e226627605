// Stand-in for the OSharp library (not served here): object mapping (handed on to Mapster), the
// event bus, conversions, reflection and identity helpers, and service lookups.
using System.Linq.Expressions;
using System.Security.Claims;
using System.Security.Principal;
using Mapster;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OSharp.Entity;

namespace OSharp.Mapping
{
    public static class MapperExtensions
    {
        public static TTarget MapTo<TTarget>(this object source) => source.Adapt<TTarget>();

        public static TTarget MapTo<TSource, TTarget>(this TSource source, TTarget target) => source.Adapt(target);

        public static IQueryable<TOutputDto> ToOutput<TOutputDto>(this IQueryable source) => source.ProjectToType<TOutputDto>();
    }
}

namespace OSharp.EventBuses
{
    public interface IEventBus
    {
        void Publish<TEventData>(TEventData eventData);

        Task PublishAsync<TEventData>(TEventData eventData);
    }

    /// <summary>Handles the events of one type.</summary>
    public interface IEventHandler<in TEventData>
    {
        Task HandleAsync(TEventData eventData);
    }

    /// <summary>Hands each event to the handlers registered for its type, in this process.</summary>
    public class EventBus : IEventBus
    {
        private readonly IServiceProvider _provider;

        public EventBus(IServiceProvider provider)
        {
            _provider = provider;
        }

        public void Publish<TEventData>(TEventData eventData) => PublishAsync(eventData).GetAwaiter().GetResult();

        public async Task PublishAsync<TEventData>(TEventData eventData)
        {
            foreach (IEventHandler<TEventData> handler in _provider.GetServices<IEventHandler<TEventData>>())
            {
                await handler.HandleAsync(eventData);
            }
        }
    }
}

namespace OSharp.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>Converts a value (text, number or JSON) to <typeparamref name="T"/>; an empty or unreadable value gives the default.</summary>
        public static T CastTo<T>(this object value)
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                object raw = value is JValue jv ? jv.Value : value;
                if (raw is JToken token)
                {
                    return token.ToObject<T>();
                }
                if (raw == null || raw is string s && s.Length == 0)
                {
                    return default;
                }
                return (T)(type.IsEnum ? Enum.Parse(type, raw.ToString())
                    : raw is string text ? System.ComponentModel.TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text)
                    : Convert.ChangeType(raw, type, System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception) when (Nullable.GetUnderlyingType(typeof(T)) != null)
            {
                return default;
            }
        }

        public static T FromJsonString<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
    }
}

namespace OSharp.Reflection
{
    public static class TypeExtensions
    {
        public static bool IsBaseOn<TBase>(this Type type) => typeof(TBase).IsAssignableFrom(type);
    }
}

namespace OSharp.Identity
{
    /// <summary>Reads the claims that sign-in gives: id, user name and nick name.</summary>
    public static class IdentityExtensions
    {
        public static string GetClaimValueFirstOrDefault(this IIdentity identity, string type)
            => (identity as ClaimsIdentity)?.FindFirst(type)?.Value;

        public static string GetUserId(this IIdentity identity) => identity.GetClaimValueFirstOrDefault(ClaimTypes.NameIdentifier);

        public static T GetUserId<T>(this IIdentity identity) => OSharp.Extensions.ObjectExtensions.CastTo<T>(identity.GetUserId());

        public static string GetUserName(this IIdentity identity) => identity.GetClaimValueFirstOrDefault(ClaimTypes.Name);

        public static string GetNickName(this IIdentity identity) => identity.GetClaimValueFirstOrDefault(ClaimTypes.GivenName);
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class OsharpServiceExtensions
    {
        /// <summary>The signed-in user of the current request.</summary>
        public static ClaimsPrincipal GetCurrentUser(this IServiceProvider provider)
            => provider.GetService<IHttpContextAccessor>()?.HttpContext?.User;

        public static ILogger GetLogger(this IServiceProvider provider, Type type)
            => provider.GetRequiredService<ILoggerFactory>().CreateLogger(type);

        public static IUnitOfWork GetUnitOfWork<TEntity, TKey>(this IServiceProvider provider)
            where TEntity : class, IEntity<TKey>
            => provider.GetRequiredService<IRepository<TEntity, TKey>>().UnitOfWork;
    }
}

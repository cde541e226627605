// Stand-in for the OSharp library (not served here): the service locator, for code that has no
// service provider at hand.
using System.Security.Claims;

namespace OSharp.Dependency
{
    public sealed class ServiceLocator
    {
        private readonly IHttpContextAccessor _httpContextAccessor = new HttpContextAccessor();

        public static ServiceLocator Instance { get; } = new ServiceLocator();

        /// <summary>The signed-in user of the current request.</summary>
        public ClaimsPrincipal GetCurrentUser() => _httpContextAccessor.HttpContext?.User;
    }
}

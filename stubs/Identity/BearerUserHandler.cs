// Sign-in stand-in: the program has no login service of its own. A request that carries
// "Authorization: Bearer <user name>" is signed in as that user of the User table, with its id,
// user name, nick name and organisation code as claims; any other request stays anonymous.
using System.Security.Claims;
using System.Text.Encodings.Web;
using JalleLor.Identity.Entities;
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using OSharp.Entity;

namespace JalleLor.Stubs.Identity
{
    public class BearerUserHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string SchemeName = "Bearer";

        public BearerUserHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder)
        {
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string header = Request.Headers.Authorization;
            if (header == null || !header.StartsWith(SchemeName + " "))
            {
                return AuthenticateResult.NoResult();
            }
            string userName = header[(SchemeName.Length + 1)..].Trim();
            User user = await Context.RequestServices.GetRequiredService<DefaultDbContext>().Set<User>()
                .AsNoTracking().FirstOrDefaultAsync(u => u.UserName == userName);
            if (user == null)
            {
                return AuthenticateResult.Fail($"用户“{userName}”不存在");
            }
            var identity = new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
                new Claim(ClaimTypes.Name, user.UserName),
                new Claim(ClaimTypes.GivenName, user.NickName ?? user.UserName),
                new Claim(JalleLor.Core.Extensions.IdentityExtensions.OrgCodeClaimType, user.OrgCode ?? string.Empty)
            }, SchemeName);
            return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName));
        }
    }

    public static class BearerUserExtensions
    {
        public static IServiceCollection AddBearerUserSignIn(this IServiceCollection services)
        {
            services.AddAuthentication(BearerUserHandler.SchemeName)
                .AddScheme<AuthenticationSchemeOptions, BearerUserHandler>(BearerUserHandler.SchemeName, null);
            return services.AddAuthorization();
        }
    }
}

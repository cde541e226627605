using System.Security.Principal;
using OSharp.Identity;

namespace JalleLor.Core.Extensions
{
    public static class IdentityExtensions
    {
        /// <summary>The claim that carries the signed-in user's organisation code.</summary>
        public const string OrgCodeClaimType = "OrgCode";

        /// <summary>The organisation code of the signed-in user.</summary>
        public static string GetOrgCode(this IIdentity identity) => identity.GetClaimValueFirstOrDefault(OrgCodeClaimType);
    }
}

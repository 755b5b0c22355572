// Stand-in for Microsoft.AspNet.Identity (not served here): the signed-in user's id is the
// NameIdentifier claim of a ClaimsIdentity.
using System.Security.Claims;
using System.Security.Principal;

namespace Microsoft.AspNet.Identity
{
    public static class IdentityExtensions
    {
        public static string GetUserId(this IIdentity identity)
        {
            Claim claim = (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.NameIdentifier);
            return claim == null ? null : claim.Value;
        }
    }
}

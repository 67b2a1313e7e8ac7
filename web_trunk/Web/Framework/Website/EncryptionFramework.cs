using System.Security.Claims;
using web_trunk.Web.Framework.Services;

namespace web_trunk.Web.Framework.Website;

// the claims a log-in token gives its user
public static class EncryptionFramework
{
    // first claim: "authorized" when the token is a live session of the user, else "unauthorized"; the identity's name is the user id
    public static Task<List<Claim>> VerifyUserLoginToken(string token, long userId)
    {
        var session = string.IsNullOrEmpty(token) ? null : SessionService.GetSession(token);
        var authorized = session != null && session.SubjectId == userId;
        return Task.FromResult(new List<Claim>
        {
            new Claim("status", authorized ? "authorized" : "unauthorized"),
            new Claim(ClaimTypes.Name, userId.ToString())
        });
    }
}

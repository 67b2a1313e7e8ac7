using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Services;

namespace web_trunk.Web.Framework.Website;

// account and session facts the sign-up and the users API ask for
public static class WebsiteFeatures
{
    // users.status
    public static AccountStatus GetAccountStatus(long userId) => (AccountStatus)UserFramework.GetUserAccountStatusInt(userId);

    // whether the cookie is a live session
    public static bool IsTokenValid(string cookie) => SessionService.ExistsSession(cookie);

    public static void SetCookie(HttpContext context, string name, string value, CookieOptions options)
        => context.Response.Cookies.Append(name, value, options);

    // the cookie of the user's live session; a new session when the user has none
    public static string GetCookieForUserId(long userId)
    {
        var session = SessionService.GetSession(userId);
        if (session == null)
        {
            SessionService.CreateSession(userId);
            session = SessionService.GetSession(userId);
        }
        return session.Id;
    }
}

using web_trunk.Web.Framework.Roblox;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Framework.Rendering;

public static class SessionHandler
{
    public const string IdentityName = ".ROBLOSECURITY";

    public class Session
    {
        public long UserID { get; set; }
        public long? Robux { get; set; }
    }

    public static long? GetUserIdFromSession(string cookie)
    {
        if (string.IsNullOrEmpty(cookie))
            return null;

        var userId = UserFramework.GetUserIdFromCookie(cookie);
        return userId is long id ? id : null;
    }

    public static bool TryAuthenticateSession(HttpRequest request, HttpResponse response, SingleSignOnOptions options)
        => UserFramework.IsLoggedIn(request);

    public static Session FetchSession(HttpRequest request, HttpResponse response)
    {
        var userId = GetUserIdFromSession(request.Cookies[IdentityName]);
        if (userId == null)
            return null;

        var robux = DbFunctions.FetchUserDataValue(userId.Value, "robux");
        return new Session
        {
            UserID = userId.Value,
            Robux = robux == null ? null : Convert.ToInt64(robux)
        };
    }
}

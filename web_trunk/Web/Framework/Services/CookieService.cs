namespace web_trunk.Web.Framework.Services;

public static class CookieService
{
    public static string GetAuthCookie(HttpRequest request, out bool error)
    {
        string cookie = request.Cookies[UserIdentifiableSettings.RobloxAuthCookieName];
        error = string.IsNullOrEmpty(cookie);
        return cookie;
    }
}

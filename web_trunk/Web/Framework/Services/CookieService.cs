using Microsoft.AspNetCore.Http;

namespace web_trunk.Web.Framework.Services;

public static class CookieService
{
    public static string GetAuthCookie(HttpRequest request, out bool error)
    {
        string cookie = request.Cookies[".ROBLOSECURITY"];
        error = string.IsNullOrEmpty(cookie);
        return cookie;
    }
}

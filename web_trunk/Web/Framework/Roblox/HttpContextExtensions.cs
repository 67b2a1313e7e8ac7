namespace web_trunk.Web.Framework.Roblox;

// the scheme and host the request came in on, to build this site's own URLs
public static class HttpContextExtensions
{
    public static string Scheme(this HttpContext context) => context.Request.Scheme;

    public static string Host(this HttpContext context) => context.Request.Host.Value;
}

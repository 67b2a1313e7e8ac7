namespace web_trunk.Web.Framework.Utilities;

public static class Utilities
{
    // the request's own address (path and query), escaped to stand in a returnUrl parameter
    public static string GetReturnUrl(HttpRequest request) => Uri.EscapeDataString(request.Path + request.QueryString);
}

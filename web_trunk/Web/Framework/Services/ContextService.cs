namespace web_trunk.Web.Framework.Services;

// facts about the request being answered
public static class ContextService
{
    // the address the request comes from (the proxy's cf-connecting-ip header when there is one)
    public static string ConnectingIP
    {
        get
        {
            var context = new HttpContextAccessor().HttpContext;
            if (context == null)
                return null;
            if (context.Request.Headers.ContainsKey("cf-connecting-ip"))
                return context.Request.Headers["cf-connecting-ip"];
            return context.Connection.RemoteIpAddress?.ToString();
        }
    }
}

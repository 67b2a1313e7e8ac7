using System.Collections.Concurrent;

namespace rbx2017.Web.Framework;

public static class HttpOnPost
{
    // The cookies handed out at log-in.
    public static ConcurrentBag<string> recievingCookies { get; } = new();
}

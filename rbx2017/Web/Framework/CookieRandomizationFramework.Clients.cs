using System.Collections.Concurrent;

namespace rbx2017.Web.Framework;

public partial class CookieRandomizationFramework
{
    public record Client(List<Models.CookieResponse> cookies);

    // The clients whose cookies are renewed every minute.
    public static ConcurrentDictionary<string, Client> randomized { get; } = new();
}

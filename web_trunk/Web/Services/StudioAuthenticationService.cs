using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;

namespace web_trunk.Web.Services;

// the ticket that Studio on a machine (known by its address) logs in with; one per address, kept while the site runs
public static class StudioAuthenticationService
{
    private static readonly ConcurrentDictionary<IPAddress, string> tickets = new();

    public static KeyValuePair<string, IPAddress> GetTicketForIP(IPAddress address)
        => new(tickets.GetOrAdd(address, _ => Convert.ToHexString(RandomNumberGenerator.GetBytes(16))), address);
}

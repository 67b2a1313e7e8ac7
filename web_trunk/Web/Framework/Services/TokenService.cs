using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace web_trunk.Web.Framework.Services;

// the website's named tokens (the X-CSRF-TOKEN its clients send), made at first use and kept while it runs
public static class TokenService
{
    private static readonly ConcurrentDictionary<string, string> tokens = new();

    public static string GetToken(string name)
        => tokens.GetOrAdd(name, _ => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
}

using System.Net;

namespace web_trunk.Web.Framework.Http;

public static class HeaderDictionaryExtensions
{
    // the header's value as an IP address, or null when it is missing or isn't one
    public static object TryGetAndParse(this IHeaderDictionary headers, string name)
        => headers.TryGetValue(name, out var value) && IPAddress.TryParse(value.ToString(), out var address) ? address : null;
}

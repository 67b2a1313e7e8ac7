using System.Collections.Concurrent;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;

namespace rbx2017.Web.Framework;

[ApiController]
[Route("/")]
public partial class CookieRandomizationFramework : ControllerBase
{
    public static string GenerateCookie()
    {
        const string cookiePrefix = "_|WARNING:-DO-NOT-SHARE-THIS.--Sharing-this-will-allow-someone-to-log-in-as-you-and-to-steal-your-ROBUX-and-items.|_";
        const string cookieSuffix = "COOKIE_SUFFIX_PLACEHOLDER";

        var chars = "ABCD1234567890";

        return $"{cookiePrefix}{new string(Enumerable.Repeat(chars, 34).Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray())}{cookieSuffix}";
    }
}

using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;

namespace web_trunk.Web.Framework.Website;

public class CookieRandomizationFramework : ControllerBase
{
    public static string GenerateCookie()
        => "_|WARNING:-DO-NOT-SHARE-THIS.--Sharing-this-will-allow-someone-to-log-in-as-you-and-to-steal-your-ROBUX-and-items.|_" +
           Guid.NewGuid().ToString().ToUpper().Replace("-", ""); // GUID DOESN'T HAVE 'Z'.

    public static string GenerateAuthTicket() => RandomNumberGenerator.GetInt32(999999, 100000000) + "";
}

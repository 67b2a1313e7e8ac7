/*
 * Generates session cookie values and numeric auth tickets.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;

namespace web_trunk.Web.Framework.Website;

public partial class CookieRandomizationFramework
{
    /// <summary>
    /// Each cookie is a fixed warning prefix followed by a new GUID as 32 uppercase hex digits.
    /// </summary>
    private static string GenerateCookie004()
        => "_|WARNING:-DO-NOT-SHARE-THIS.--Sharing-this-will-allow-someone-to-log-in-as-you-and-to-steal-your-ROBUX-and-items.|_" +
           Guid.NewGuid().ToString().ToUpper().Replace("-", ""); // GUID DOESN'T HAVE 'Z'.

    /// <summary>
    /// GetInt32's upper bound is exclusive, so tickets run from 999999 to 99999999, which is six to
    /// eight digits.
    /// </summary>
    private static string GenerateAuthTicket004() => RandomNumberGenerator.GetInt32(999999, 100000000) + "";
}

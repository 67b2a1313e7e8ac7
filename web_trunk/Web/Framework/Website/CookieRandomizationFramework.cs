/*
 * Builds random strings of uppercase letters and digits, drawing both the length and each
 * character from the cryptographic random generator.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;

namespace web_trunk.Web.Framework.Website;
public partial class CookieRandomizationFramework : ControllerBase
{
    public static string GenerateCookie()
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        // Upper bounds are exclusive, so cookie lengths run from 712 to 923 characters.
        return new string(
        Enumerable.Repeat(chars, RandomNumberGenerator.GetInt32(712, 924))
          .Select(s => s[RandomNumberGenerator.GetInt32(s.Length)])
          .ToArray());
    }

    public static string GenerateAuthTicket()
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        // Tickets run from 50 to 99 characters.
        return new string(
        Enumerable.Repeat(chars, RandomNumberGenerator.GetInt32(50, 100))
          .Select(s => s[RandomNumberGenerator.GetInt32(s.Length)])
          .ToArray());
    }
}

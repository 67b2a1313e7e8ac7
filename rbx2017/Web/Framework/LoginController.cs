/*
 * Signs a user in from a posted form. It loads the Users row by username and checks the password
 * with BCrypt. It then mints a random cookie, stores it in Sessions, adds it to
 * HttpOnPost.recievingCookies and sets it as .HBCOOK. Every failed check redirects to / without a
 * reason. A GET forwards signup links to /newlogin, keeping the query string.
 */
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using rbx2017.PageModels;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace rbx2017.Web.Framework;

public class LoginController : ControllerBase
{   
    [HttpGet("account/signupredir")]
    public IActionResult SignupRedirect() => Redirect("/newlogin" + Request.QueryString);

    [HttpPost("NewLogin")]
    [ValidateAntiForgeryToken]
    public async Task<ActionResult> Login([FromForm] string username, [FromForm] string password, [FromForm] string submitLogin, [FromForm] string ReturnUrl)
    {
        using var database = DatabaseFramework.connection;

        var sqlResult = CSharpSQL.SQL.Selecter.Build()
        .text(@"username, password, userid FROM ""{table}"" WHERE ""{src}"" = @username")
        .table("Users")
        .compile("username")
        .Result(database, r => new LoginRequest(r.GetString(0), r.GetString(1), r.GetInt64(2)), ("@username", username));

        // No Users row has this username.
        if (sqlResult == null)
            return Redirect("/");

        if (FilteringController.IsFiltered(username, password) ||
            !BCrypt.Net.BCrypt.Verify(password, sqlResult.Value.password))
        { 
            return Redirect("/");
        }

        if (username.Length == 0 || password.Length == 0)
        { 
            return Redirect("/");
        }

        // 1024 random bytes hash with SHA-256 to 32 bytes, which ToHexString turns into 64
        // uppercase hex characters.
        var BytesOfNewCookie = RandomNumberGenerator.GetBytes(1024);

        byte[] cookieSha = SHA256.Create().ComputeHash(BytesOfNewCookie),
        sessionKeySha = SHA256.Create().ComputeHash(BytesOfNewCookie);

        var CookieShaEncoded = Convert.ToHexString(cookieSha);
        var SessionKey = Convert.ToHexString(sessionKeySha);

        // The value is a fixed prefix, then a leading slice of the hex whose length is Next(64),
        // so 0 to 63 characters, then all 64 hex characters. If Next returns 10, 74 characters
        // follow the prefix.
        var CookieAndMetadata = $"_moonwalkerhelgdsgasdgsadygasfgyasf{CookieShaEncoded[..Random.Shared.Next(CookieShaEncoded.Length)]}{CookieShaEncoded}";

        // Only the text before the first colon of each IP address is stored.
        database.BasicInsert("Sessions", new() {
            { "userId", sqlResult.Value.id},
            { "key", SessionKey },
            { "deviceId", Ulid.NewUlid(DateTimeOffset.Now).ToString()},
            { "IspCountryCode", HttpContext.Connection.LocalIpAddress!.ToString().Split(":")[0] },
            { "cookie", CookieAndMetadata},
            { "ipaddr", HttpContext.Connection.RemoteIpAddress!.ToString().Split(":")[0]}
        });

        HttpOnPost.recievingCookies.Add(CookieAndMetadata);

        HttpContext.Response.Cookies.Append(".HBCOOK", CookieAndMetadata);

        return Redirect("/Login/NormalMobileLogin.aspx");
    }
}

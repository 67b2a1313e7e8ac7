/*
 * Handles sign-in, sign-out and a few account redirects, reading and writing the Users and
 * sessions tables through the shared connection in DatabaseFramework.connection. Both login
 * actions follow one sequence: look up the password hash by username and verify it, then record
 * the client IP on the user row. Next they reuse the user's unexpired session key or insert a new
 * one, give the session a fresh unique auth ticket, stamp lastonline and set the session cookie.
 * The form login replies with a camel-cased JSON user object and the mobile login with a smaller
 * one.
 */
using System.Data;
using System.Data.Common;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Npgsql;
using NpgsqlTypes;
using web_trunk.Web.Framework.Models;

namespace web_trunk.Web.Framework.Website;

public partial class LoginFramework : ControllerBase
{
    /// <summary>
    /// Accepts OPTIONS, GET and POST on one route; any exception from the delete or the cookie
    /// removal is turned into a generic problem response instead of propagating.
    /// </summary>
    [HttpOptions("authentication/logout")]
    [HttpGet("authentication/logout")]
    [HttpPost("authentication/logout")]
    public IActionResult LogoutAndRefresh()
    {
        try
        {
            using var logoutCmd = new NpgsqlCommand("delete from sessions where key=@k", DatabaseFramework.connection);
            // The key is the session cookie's value, so deleting that row ends the server-side
            // session for that cookie whatever its browser expiry.
            logoutCmd.Parameters.AddWithValue("k", Request.Cookies[".ROBLOSECURITY"] ?? "");

            logoutCmd.ExecuteNonQuery();
            logoutCmd.Dispose();

            // These run only after the delete succeeds; if it throws, the catch returns a problem
            // response and the cookies stay set.
            Response.Cookies.Delete(".ROBLOSECURITY");
            Response.Cookies.Delete(".ROBLOSECURITY-LT");

            return Ok();
        }
        catch
        {
            return Problem();
        }
    }


    /// <summary>
    /// Reports only whether any Users row has exactly this username, as existing true or false; the
    /// Id value itself is never read.
    /// </summary>
    [HttpGet("UserCheck/doesusernameexist")]
    public dynamic DoesUserNameExist(string username)
    {
        using var con = DatabaseFramework.connection;
        using var command = new NpgsqlCommand("SELECT Id FROM Users WHERE Username=@username", con);
        command.Parameters.AddWithValue("username", username);
        var reader = command.ExecuteReader();

        if (!reader.HasRows)
            return new JsonResult(new { existing = false });

        return new JsonResult(new { existing = true });
    }

    [HttpGet("account/signupredir")]
    public IActionResult SignupRedirect()
    {
        // The client address comes from the connection and is replaced by the cf-connecting-ip
        // header whenever that header is present.
        var ip = HttpContext.Connection.RemoteIpAddress.ToString();
        if (Request.Headers.ContainsKey("cf-connecting-ip"))
            ip = Request.Headers["cf-connecting-ip"];
        using var sql = new NpgsqlCommand("SELECT * FROM Users WHERE IP=@ip", DatabaseFramework.connection);
        sql.Parameters.AddWithValue("ip", ip);
        var reader = sql.ExecuteReader();
        // A client whose IP matches no user goes to /NewLogin, otherwise to /login, which
        // LoginRedirect below forwards to /NewLogin as well.
        if (!reader.HasRows)
            return Redirect("/NewLogin");
        return Redirect("/login");
    }

    [HttpGet("login")]
    public IActionResult LoginRedirect()
    {
        return Redirect("/NewLogin");
    }

    [HttpGet("my/avatar")]
    [HttpGet("my/character")]
    public IActionResult AvatarRedirect()
    {
        return Redirect("/avatar");
    }

    /// <summary>
    /// Form login guarded by an anti-forgery token; an empty field, an unknown username and a wrong
    /// password all get the same bare 400.
    /// </summary>
    [HttpPost("NewLogin")]
    [ValidateAntiForgeryToken]
    public async Task<ActionResult> Login([FromForm] string username, [FromForm] string password,
        [FromForm] string submitLogin,
        [FromForm] string ReturnUrl)
    {
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            return BadRequest();

        if (ReturnUrl == null)
            ReturnUrl = "/home";

        password = password.Replace("it's a password", ".");

        using var cmd = new NpgsqlCommand("SELECT PasswordHash, Membership, Id FROM Users WHERE Username=@username",
            DatabaseFramework.connection);
        cmd.Parameters.AddWithValue("username", username);

        var reader = cmd.ExecuteReader();
        if (!reader.HasRows)
            return BadRequest();

        // Only the first matching row is read, so a username is expected to identify one user.
        reader.Read();

        dynamic userHashed = reader.GetString(0);
        dynamic userMembership = (MembershipType)reader.GetInt32(1);
        dynamic userId = reader.GetInt64(2);

        // The reader is closed before the next command runs, because Npgsql allows one open reader
        // per connection and the IP update uses the same connection.
        reader.Close();

        cmd.Dispose();

        // Only a password that matches the stored hash moves on to the IP and session steps.
        if (!HashFramework.Verify(userHashed, password))
            return BadRequest();

        var ip = HttpContext.Connection.RemoteIpAddress.ToString();
        if (Request.Headers.ContainsKey("cf-connecting-ip"))
            ip = Request.Headers["cf-connecting-ip"]; // incase login is fake..

        // The IP stored here is what SignupRedirect later matches against.
        using var ipcmd = new NpgsqlCommand("UPDATE Users SET IP=@ip WHERE Id=@id", DatabaseFramework.connection);
        ipcmd.Parameters.AddWithValue("ip", ip);
        ipcmd.Parameters.AddWithValue("id", userId);
        ipcmd.ExecuteNonQuery();

        // Seeing how the login flow is.. login, the cookie is assigned to the user.
        string cookie;
        // At most one unexpired session is fetched; expired rows are ignored, so a user whose
        // sessions have all lapsed gets a new one.
        using (var chckCookie= new NpgsqlCommand("SELECT Key,AuthTicket FROM sessions WHERE Id=@id AND Expiration > NOW() LIMIT 1",
                   DatabaseFramework.connection))
        {
            chckCookie.Parameters.AddWithValue("id", userId);
            var adapter = new NpgsqlDataAdapter(chckCookie);
            var ds = new DataSet();
            adapter.Fill(ds);
            var rows = ds.Tables[0].Rows;

            if (rows.Count <= 0)
            {
                // No live session: a new cookie key is stored with a 30-day expiry, matching the
                // cookie's 30-day Expires set below.
                cookie = CookieRandomizationFramework.GenerateCookie();

                string authTicket;
                do
                {
                    // Tickets are drawn until Sessions.DoesAuthTicketExist reports no clash, which
                    // keeps AuthTicket unique across sessions.
                    authTicket = CookieRandomizationFramework.GenerateAuthTicket();
                } while (await Sessions.DoesAuthTicketExist(authTicket));

                using var command =
                    new NpgsqlCommand(
                        "INSERT INTO Sessions(Id,Key,AuthTicket, Expiration) VALUES(@id, @ticket, @authTicket, NOW() + make_interval(days => 30))",
                        DatabaseFramework.connection);
                command.Parameters.AddWithValue("id", userId);
                command.Parameters.AddWithValue("ticket", cookie);
                command.Parameters.AddWithValue("authTicket", authTicket);
                await command.ExecuteNonQueryAsync();
            }
            else
            {
                // Live session: its key is reused as the cookie, so each login while it lasts
                // shares that one session; only the auth ticket is replaced and the row's expiry
                // is not extended.
                cookie = rows[0]["Key"].ToString();

                string authTicket;
                do
                {
                    authTicket = CookieRandomizationFramework.GenerateAuthTicket();
                } while (await Sessions.DoesAuthTicketExist(authTicket));

                using var command =
                    new NpgsqlCommand("UPDATE sessions SET authticket=@at WHERE Id=@id AND Key=@key",
                        DatabaseFramework.connection);
                command.Parameters.AddWithValue("id", userId);
                command.Parameters.AddWithValue("key", cookie);
                command.Parameters.AddWithValue("at", authTicket);
                await command.ExecuteNonQueryAsync();
            }
        }

        // lastonline is written with the server's local time.
        await DatabaseManager.UpdateColumnAtId(userId, "lastonline", DateTime.Now);

        // HttpOnly keeps page scripts from reading the cookie; Secure follows the request scheme,
        // so over plain HTTP the flag is off.
        var opts = new CookieOptions
        {
            Expires = DateTime.Now.AddDays(30), // 30 days 
            SameSite = SameSiteMode.Lax,
            HttpOnly = true,
            Secure = Request.IsHttps
        };

        Response.Cookies.Append(".ROBLOSECURITY", cookie, opts);

        var jsonSettings = new JsonSerializerSettings()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
        // isBanned is always false here; the camel-case resolver leaves these already camel-cased
        // names, such as displayName, as written.
        var response = new
        {
            user = new
            {
                id = userId,
                name = username,
                displayName = username
            },
            isBanned = false
        };
        return Content(JsonConvert.SerializeObject(response, jsonSettings), "application/json");
    }

    // Mobile API

    [HttpGet("users/account-info")]
    private ActionResult<dynamic> GetMobileUserInfo004()
    {
        // Requires a logged-in session; the user id is then taken from the session cookie and one
        // Users row is read by column position, so the SELECT order must match the Get calls.
        if (!UserFramework.IsLoggedIn(Request))
            return Unauthorized();
        
        using var userSql =
            new NpgsqlCommand(
                "SELECT id,username,username as displayName,rap,coins,membership,isadmin,pastnamesjson FROM Users WHERE Id=@id",
                DatabaseFramework.connection);
        userSql.Parameters.AddWithValue("id", UserFramework.GetUserIdFromCookie(Request.Cookies[".ROBLOSECURITY"]));
        using var userReader = userSql.ExecuteReader();
        userReader.Read();
        // pastnamesjson is split on commas, so "old1,old2" gives ["old1","old2"] and an empty
        // value gives one empty string.
        return Ok(new
        {
            id = userReader.GetInt64(0),
            name = userReader.GetString(1),
            displayName = userReader.GetString(2),
            rap = userReader.GetInt64(3),
            coins = userReader.GetInt64(4),
            membership = userReader.GetInt32(5),
            isAdmin = userReader.GetBoolean(6),
            pastNames = userReader.GetString(7).Split(","),
        });
    }

    [HttpGet("mobileapi/check-app-version")]
    public ActionResult<dynamic> CheckAppVersion(string appVersion)
    {
        // Always answers UpgradeAction 1 and DeprecationAction 0, whatever version the caller
        // sends.
        return Ok(new
        {
            data = new
            {
                UpgradeAction = 1,
                DeprecationAction = 0
            },
        });
    }


    /// <summary>
    /// JSON-body login for the mobile client with the same checks and session handling as the form
    /// login; it differs in its unknown-user error, the cookie's SameSite mode and the reply.
    /// </summary>
    [HttpPost("v2/login")]
    public async Task<dynamic> LoginMobile()
    {
        // The body is read as raw JSON and bound dynamically, so username and password must be
        // present as top-level properties.
        var r = new StreamReader(HttpContext.Request.Body);
        var requestBody = await r.ReadToEndAsync();
        var jsonBody = JsonConvert.DeserializeObject<dynamic>(requestBody);

        var username = jsonBody.username.ToString();
        var password = jsonBody.password.ToString();
        
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            return BadRequest();

        password = password.Replace("it's a password", ".");

        using var cmd = new NpgsqlCommand("SELECT PasswordHash, Membership, Id FROM Users WHERE Username=@username",
            DatabaseFramework.connection);
        cmd.Parameters.AddWithValue("username", username);

        var reader = cmd.ExecuteReader();
        // An unknown username gets 409 with error code 1, while a wrong password below gets a bare
        // 400.
        if (!reader.HasRows)
            return Conflict(new
            {
                errors = new[]
                {
                    new
                    {
                        message = "The username or password you entered is incorrect.",
                        code = 1
                    }
                }
            });

        reader.Read();

        dynamic userHashed = reader.GetString(0);
        dynamic userMembership = (MembershipType)reader.GetInt32(1);
        dynamic userId = reader.GetInt64(2);

        reader.Close();

        cmd.Dispose();

        if (!HashFramework.Verify(userHashed, password))
            return BadRequest();

        // From here the IP, session and lastonline steps repeat the form login's.
        var ip = HttpContext.Connection.RemoteIpAddress.ToString();
        if (Request.Headers.ContainsKey("cf-connecting-ip"))
            ip = Request.Headers["cf-connecting-ip"]; // incase login is fake..

        using var ipcmd = new NpgsqlCommand("UPDATE Users SET IP=@ip WHERE Id=@id", DatabaseFramework.connection);
        ipcmd.Parameters.AddWithValue("ip", ip);
        ipcmd.Parameters.AddWithValue("id", userId);
        ipcmd.ExecuteNonQuery();

        // Seeing how the login flow is.. login, the cookie is assigned to the user.
        string cookie;
        using (var chckCookie= new NpgsqlCommand("SELECT Key,AuthTicket FROM sessions WHERE Id=@id AND Expiration > NOW() LIMIT 1",
                   DatabaseFramework.connection))
        {
            chckCookie.Parameters.AddWithValue("id", userId);
            var adapter = new NpgsqlDataAdapter(chckCookie);
            var ds = new DataSet();
            adapter.Fill(ds);
            var rows = ds.Tables[0].Rows;

            if (rows.Count <= 0)
            {
                cookie = CookieRandomizationFramework.GenerateCookie();

                string authTicket;
                do
                {
                    authTicket = CookieRandomizationFramework.GenerateAuthTicket();
                } while (await Sessions.DoesAuthTicketExist(authTicket));

                using var command =
                    new NpgsqlCommand(
                        "INSERT INTO Sessions(Id,Key,AuthTicket, Expiration) VALUES(@id, @ticket, @authTicket, NOW() + make_interval(days => 30))",
                        DatabaseFramework.connection);
                command.Parameters.AddWithValue("id", userId);
                command.Parameters.AddWithValue("ticket", cookie);
                command.Parameters.AddWithValue("authTicket", authTicket);
                await command.ExecuteNonQueryAsync();
            }
            else
            {
                cookie = rows[0]["Key"].ToString();

                string authTicket;
                do
                {
                    authTicket = CookieRandomizationFramework.GenerateAuthTicket();
                } while (await Sessions.DoesAuthTicketExist(authTicket));

                using var command =
                    new NpgsqlCommand("UPDATE sessions SET authticket=@at WHERE Id=@id AND Key=@key",
                        DatabaseFramework.connection);
                command.Parameters.AddWithValue("id", userId);
                command.Parameters.AddWithValue("key", cookie);
                command.Parameters.AddWithValue("at", authTicket);
                await command.ExecuteNonQueryAsync();
            }
        }

        await DatabaseManager.UpdateColumnAtId(userId, "lastonline", DateTime.Now);

        // SameSite None lets the cookie travel on cross-site requests, unlike the Lax mode of the
        // form login.
        var opts = new CookieOptions
        {
            Expires = DateTime.Now.AddDays(30), // 30 days 
            SameSite = SameSiteMode.None,
            HttpOnly = true,
            Secure = Request.IsHttps
        };

        Response.Cookies.Append(".ROBLOSECURITY", cookie, opts);

        using var userSql =
            new NpgsqlCommand(
                "SELECT id,username,membership FROM Users WHERE Id=@id",
                DatabaseFramework.connection);
        userSql.Parameters.AddWithValue("id", userId);

        using var userReader = userSql.ExecuteReader();
        userReader.Read();
        
        // The reply carries userId, userName and membershipType, the MembershipType value read
        // with the password hash.
        return Ok(new
        {
            userId,
            userName = username,
            membershipType = userMembership
        });
    }
}

/*
 * Logout, redirects and password login for LoginFramework. LogoutAndRefresh002 holds the database
 * semaphore while it expires three session cookies and deletes the session row, then redirects to
 * / with 303. Three small actions redirect to fixed pages with 303. Login002 looks the user up by
 * name, rejects bad lengths and disabled accounts, and checks the password with Argon2i using
 * parameters stored on the row. On success it stores a new GUID session, sets it in three cookies,
 * and picks a redirect from the weekly event date and ReturnUrl. Every failure or exception
 * returns to the login page.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;
using Konscious.Security.Cryptography;
using Microsoft.AspNetCore.Authentication;
using System.Security.Cryptography;
using System.Security.Policy;
using Microsoft.IdentityModel.Logging;
using System.Net;
using Microsoft.Extensions.Options;


namespace web_trunk.Web.Framework.Website
{
    public partial class LoginFramework
    {
        [HttpOptions("authentication/logout")]
        [HttpPost("authentication/logout")]
        private IActionResult LogoutAndRefresh002()
        {
            try
            {
                // The semaphore is held for the whole action and released in the finally. Other
                // requests that need it wait until the logout finishes.
                DatabaseFramework.AcquireConnectionMutex(nameof(LogoutAndRefresh));


                // The cookies are cleared and the session is deleted only when the lookup result
                // is not null.
                if (UserFramework.GetUserIdFromCookie(HttpContext.Request.Cookies[".ROBLOSECURITY"]) != null)
                {
                    // An expiry one day in the past makes the browser drop each cookie. Domain and
                    // Path must match those used when the cookie was set.
                    var CookieExpiredDate = new CookieOptions { HttpOnly = false, Expires = DateTime.Now.AddDays(-1), Domain = "www.velvotor.example", Path = "/" };
                    HttpContext.Response.Cookies.Append(".AlteDex.ROBLOSECURITY", "", CookieExpiredDate);
                    HttpContext.Response.Cookies.Append(".ROBLOSECURITY", "", CookieExpiredDate);
                    HttpContext.Response.Cookies.Append(".idtk", "", CookieExpiredDate);
                    // The connection getter waits on the semaphore already held above. So this
                    // uses the untracked unsafeConnection and closes it itself.
                    var conn = DatabaseFramework.unsafeConnection;
                    string query = "DELETE FROM sessions WHERE cookie = @cookie";
                    NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
                    // ?? "" turns a missing cookie into an empty string, so the parameter is never
                    // null.
                    cmd.Parameters.AddWithValue("@cookie", HttpContext.Request.Cookies[".ROBLOSECURITY"] ?? "");
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                

                // 303 makes the browser follow up with a GET to /, even after a POST.
                HttpContext.Response.StatusCode = 303;
                HttpContext.Response.Headers.Add("Location", "/");
                return new EmptyResult();
            }
            finally
            {
                DatabaseFramework.ReleaseConnectionMutex();
            }
        }

        [HttpGet("account/signupredir")]
        private IActionResult SignupRedirect002()
        {
            HttpContext.Response.StatusCode = 303;
            HttpContext.Response.Headers.Add("Location", "/sign-up/");
            return new EmptyResult();
        }

        [HttpGet("login")]
        private IActionResult LoginRedirect002()
        {
            HttpContext.Response.StatusCode = 303;
            HttpContext.Response.Headers.Add("Location", "/Login/Default.aspx");
            return new EmptyResult();
        }

        [HttpGet("my/avatar")]
        [HttpGet("my/character")]
        private IActionResult AvatarRedirect002()
        {
            HttpContext.Response.StatusCode = 303;
            HttpContext.Response.Headers.Add("Location", "/Character.aspx");
            return new EmptyResult();
        }

        [ValidateAntiForgeryToken]
        [HttpPost("NewLogin")]
        private async Task<ActionResult> Login002(
            [FromForm] string username, [FromForm] string password, [FromForm] string submitLogin, [FromForm] string ReturnUrl)
        {
            try
            {
                // Single quotes are removed before the lookup and the length check. A name typed
                // with quotes is matched without them.
                username = username.Replace("'", "");
                string methodUsed = "None";
                var conn = DatabaseFramework.connection;
                string query = $"SELECT * FROM users WHERE username = @username";
                NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@username", username);
                var reader = cmd.ExecuteReader();
                // The length bounds are exclusive. Names of 4 to 19 characters continue; 3 or 20
                // characters go to lockout code 7.
                if (username.Length <= 3 || username.Length >= 20)
                    return LocalRedirect("/Error/Lockout.aspx?ErrorCode=7");
                // Every path inside returns on the first row, so this loop body runs at most once.
                while (await reader.ReadAsync())
                {
                    // enabled is parsed from its text form. false sends the user to lockout code
                    // 4.
                    if (!bool.Parse(reader["enabled"].ToString()))
                    {
                        conn.Close();
                        return LocalRedirect("/Error/Lockout.aspx?ErrorCode=4");
                    }
                    // This builds the text argon2i:yes only when the column holds yes. Any other
                    // value falls through to the login page.
                    methodUsed = $"argon2i:{reader["requestedpasswordargon2hashed"]}";
                    if (methodUsed == "argon2i:yes" && username.Length > 3)
                    {
                        // The input is the UTF-8 bytes of the password. Parallelism is fixed at 1,
                        // while memory, salt and iterations come from the row, so each user's
                        // stored parameters are reproduced.
                        Argon2i argon2i = new Argon2i(System.Text.Encoding.UTF8.GetBytes(password));
                        argon2i.DegreeOfParallelism = 1;
                        // short.Parse caps the stored memory and iterations at 32767. A larger
                        // value throws and ends in the catch.
                        argon2i.MemorySize = short.Parse(reader["requestedpasswordargon2memory"].ToString());
                        argon2i.Salt = Convert.FromBase64String(reader["requestedpasswordargon2salt"].ToString());
                        argon2i.Iterations = short.Parse(reader["requestedpasswordargon2iterations"].ToString());
                        await argon2i.GetBytesAsync(1).ConfigureAwait(false);
                        // The 64-byte digest is compared as Base64 text with the stored hash,
                        // using exact string equality.
                        if (Convert.ToBase64String(await argon2i.GetBytesAsync(64)) == reader["requestedpasswordargon2hash"].ToString())
                        {
                            // The random GUID is the session token. It is stored in sessions and
                            // set in all three cookies.
                            Guid sessionCookie = Guid.NewGuid();
                            long userId = long.Parse(reader["id"].ToString());
                            // Closing here also ends the open reader. Every path below returns, so
                            // the outer loop never reads again.
                            conn.Close();
                            conn = DatabaseFramework.unsafeConnection;
                            string sessionQuery = "INSERT INTO sessions (cookie,userid) VALUES (@cookie, @userid);";
                            NpgsqlCommand sessionCmd = new NpgsqlCommand(sessionQuery, conn);
                            sessionCmd.Parameters.AddWithValue("@cookie", sessionCookie.ToString());
                            sessionCmd.Parameters.AddWithValue("@userid", userId);
                            sessionCmd.ExecuteNonQuery();
                            conn.Close();
                            // These cookies are Secure and HttpOnly, last 255 years, and are
                            // scoped to the www host at path /.
                            var CookieOption = new CookieOptions { HttpOnly = true, Expires = DateTime.Now.AddYears(255), Domain = "www.velvotor.example",Path= "/",Secure=true};
                            HttpContext.Response.Cookies.Append(".ROBLOSECURITY", sessionCookie.ToString(), CookieOption);
                            HttpContext.Response.Cookies.Append(".AlteDex.ROBLOSECURITY", sessionCookie.ToString(), CookieOption);
                            HttpContext.Response.Cookies.Append(".idtk", sessionCookie.ToString(), CookieOption);
                            // RBXSource is expired by setting a date one day in the past.
                            HttpContext.Response.Cookies.Append("RBXSource", "", new CookieOptions { Expires = DateTime.Now.AddDays(-1),Path = "/"});
                            // These raw Set-Cookie headers carry names without values and are
                            // added beside the ones written by Cookies.Append.
                            HttpContext.Response.Headers.Append("Set-Cookie", ".ROBLOSECURITY"+"; SameSite=Lax; Domain=www.velvotor.example; Path=/");
                            HttpContext.Response.Headers.Append("Set-Cookie", ".AlteDex.ROBLOSECURITY" + "; SameSite=Lax; Domain=.velvotor.example; Path=/");
                            HttpContext.Response.Headers.Append("Set-Cookie", ".idtk" + "; SameSite=Lax; Domain=www.velvotor.example; Path=/");
                            HttpContext.Response.Headers.Append("Set-Cookie" ,"RBXSource=; SameSite=Lax; Domain=www.velvotor.example; Path=/");

                            var userConn = DatabaseFramework.connection;
                            string userQuery = "SELECT * FROM users WHERE id = @id";
                            NpgsqlCommand userCmd = new NpgsqlCommand(userQuery, userConn);
                            userCmd.Parameters.AddWithValue("@id", userId);
                            var userReader = userCmd.ExecuteReader();
                            while (userReader.Read())
                            {
                                // A NextWeekEvent earlier than the current UTC time means the
                                // weekly event is due. Example: a stored date three days ago is
                                // due, so the date moves ahead and the user goes to the weekly
                                // page.
                                if (DateTime.Parse(userReader["NextWeekEvent"].ToString()) < DateTime.Now.ToUniversalTime())
                                {
                                    userConn.Close();
                                    userConn = DatabaseFramework.unsafeConnection;
                                    string nextWeekEventQuery = "UPDATE users SET NextWeekEvent = @NextWeekEvent where id = @Id";
                                    NpgsqlCommand nextWeekEventCmd = new NpgsqlCommand(nextWeekEventQuery, userConn);
                                    nextWeekEventCmd.Parameters.AddWithValue("@Id", userId);
                                    // The new date is local time plus seven days.
                                    nextWeekEventCmd.Parameters.AddWithValue("@NextWeekEvent", DateTime.Now.AddDays(7));
                                    nextWeekEventCmd.ExecuteNonQuery();
                                    userConn.Close();
                                    // This is a case-insensitive substring test, so any ReturnUrl
                                    // containing the signup address matches. A null ReturnUrl
                                    // throws and ends in the catch.
                                    if (ReturnUrl.ToLower().Contains("https://www.velvotor.example/signup"))
                                    {
                                        return RedirectToAction("themefinland2003111926", "Default");
                                    } else
                                    {
                                        HttpContext.Response.StatusCode = 302;
                                        HttpContext.Response.Cookies.Delete("RBXSRC");
                                        HttpContext.Response.Cookies.Delete("RBXSource");
                                        HttpContext.Response.Cookies.Delete("RBXSource");
                                        HttpContext.Response.Headers.Add("Set-Cookie", "RBXSource=; Path=/; Expires=Thu, 01 Jan 1970 00:00:00 GMT; SameSite=Lax; Secure;");
                                        HttpContext.Response.Headers.Add("Set-Cookie", "newloginr=r1; SameSite=Lax; Domain=www.velvotor.example; Path=/");
                                        // Response.Redirect sets 302 and the Location header. The
                                        // empty ContentResult returned after it adds no body.
                                        HttpContext.Response.Redirect("/WeeklyF10.aspx");
                                        return new ContentResult();
                                    }
                                    
                                }
                                else
                                {
                                    // This is an exact comparison, unlike the substring test
                                    // above. Only that exact signup URL takes the permanent
                                    // redirect.
                                    if (ReturnUrl != "https://www.velvotor.example/signup")
                                    {
                                        conn.Close();
                                        HttpContext.Response.StatusCode = 302;
                                        HttpContext.Response.Cookies.Delete("RBXSRC");
                                        HttpContext.Response.Cookies.Delete("RBXSource");
                                        HttpContext.Response.Cookies.Delete("RBXSource");
                                        HttpContext.Response.Headers.Add("Set-Cookie", "RBXSource=; Path=/; Expires=Thu, 01 Jan 1970 00:00:00 GMT; SameSite=Lax; Secure;");
                                        HttpContext.Response.Headers.Add("Set-Cookie", "newloginr=r1; SameSite=Lax; Domain=www.velvotor.example; Path=/");
                                        // Url.IsLocalUrl lets only site-relative paths through. An
                                        // absolute, external or null ReturnUrl sends the user to /
                                        // instead.
                                        HttpContext.Response.Redirect(Url.IsLocalUrl(ReturnUrl) ? ReturnUrl : "/");
                                        return new ContentResult();
                                    }
                                    else
                                    {
                                        conn.Close();
                                        // RedirectPermanent answers 301 to /.
                                        return RedirectPermanent("/");
                                    }
                                }
                            }
                            // This is reached only when the second read finds no row for the id.
                            // The same local-only redirect applies.
                            userConn.Close();
                            HttpContext.Response.StatusCode = 302;
                            HttpContext.Response.Cookies.Delete("RBXSRC");
                            HttpContext.Response.Cookies.Delete("RBXSource");
                            HttpContext.Response.Cookies.Delete("RBXSource");
                            HttpContext.Response.Headers.Add("Set-Cookie", "RBXSource=; Path=/; Expires=Thu, 01 Jan 1970 00:00:00 GMT; SameSite=Lax; Secure;");
                            HttpContext.Response.Headers.Add("Set-Cookie", "newloginr=r1; SameSite=Lax; Domain=www.velvotor.example; Path=/");
                            HttpContext.Response.Redirect(Url.IsLocalUrl(ReturnUrl) ? ReturnUrl : "/");
                            return new ContentResult();
                        }
                        else
                        {

                            // A wrong password returns to the login page with no error code.
                            return LocalRedirect("/Login/Default.aspx");
                        }
                    }
                    else
                    {
                        // Rows without the argon2i flag cannot log in through this path.
                        return LocalRedirect("/Login/Default.aspx");
                    }
                }
                // An unknown username ends at the login page, just like a wrong password.
                conn.Close();
                return LocalRedirect("/Login/Default.aspx");
            } catch (Exception ex)
            {
                // Any exception, such as a parse failure on a row value or a missing form field,
                // is written to the console and treated as a failed login.
                Console.WriteLine(ex.ToString());
                return LocalRedirect("/Login/Default.aspx");
            }
        }
    }
}

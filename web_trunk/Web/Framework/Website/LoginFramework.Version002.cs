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
                DatabaseFramework.AcquireConnectionMutex(nameof(LogoutAndRefresh));


                if (UserFramework.GetUserIdFromCookie(HttpContext.Request.Cookies[".ROBLOSECURITY"]) != null)
                {
                    var CookieExpiredDate = new CookieOptions { HttpOnly = false, Expires = DateTime.Now.AddDays(-1), Domain = "www.velvotor.example", Path = "/" };
                    HttpContext.Response.Cookies.Append(".AlteDex.ROBLOSECURITY", "", CookieExpiredDate);
                    HttpContext.Response.Cookies.Append(".ROBLOSECURITY", "", CookieExpiredDate);
                    HttpContext.Response.Cookies.Append(".idtk", "", CookieExpiredDate);
                    var conn = DatabaseFramework.unsafeConnection;
                    string query = "DELETE FROM sessions WHERE cookie = @cookie";
                    NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
                    cmd.Parameters.AddWithValue("@cookie", HttpContext.Request.Cookies[".ROBLOSECURITY"] ?? "");
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                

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
                username = username.Replace("'", "");
                string methodUsed = "None";
                var conn = DatabaseFramework.connection;
                string query = $"SELECT * FROM users WHERE username = @username";
                NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@username", username);
                var reader = cmd.ExecuteReader();
                if (username.Length <= 3 || username.Length >= 20)
                    return LocalRedirect("/Error/Lockout.aspx?ErrorCode=7");
                while (await reader.ReadAsync())
                {
                    if (!bool.Parse(reader["enabled"].ToString()))
                    {
                        conn.Close();
                        return LocalRedirect("/Error/Lockout.aspx?ErrorCode=4");
                    }
                    methodUsed = $"argon2i:{reader["requestedpasswordargon2hashed"]}";
                    if (methodUsed == "argon2i:yes" && username.Length > 3)
                    {
                        Argon2i argon2id = new Argon2i(System.Text.Encoding.UTF8.GetBytes(password));
                        argon2id.DegreeOfParallelism = 1;
                        argon2id.MemorySize = short.Parse(reader["requestedpasswordargon2memory"].ToString());
                        argon2id.Salt = Convert.FromBase64String(reader["requestedpasswordargon2salt"].ToString());
                        argon2id.Iterations = short.Parse(reader["requestedpasswordargon2iterations"].ToString());
                        await argon2id.GetBytesAsync(1).ConfigureAwait(false);
                        if (Convert.ToBase64String(await argon2id.GetBytesAsync(64)) == reader["requestedpasswordargon2hash"].ToString())
                        {
                            Guid g = Guid.NewGuid();
                            long userId = long.Parse(reader["id"].ToString());
                            conn.Close();
                            conn = DatabaseFramework.unsafeConnection;
                            string query2 = "INSERT INTO sessions (cookie,userid) VALUES (@cookie, @userid);";
                            NpgsqlCommand cmd4 = new NpgsqlCommand(query2, conn);
                            cmd4.Parameters.AddWithValue("@cookie", g.ToString());
                            cmd4.Parameters.AddWithValue("@userid", userId);
                            cmd4.ExecuteNonQuery();
                            conn.Close();
                            var CookieOption = new CookieOptions { HttpOnly = true, Expires = DateTime.Now.AddYears(255), Domain = "www.velvotor.example",Path= "/",Secure=true};
                            HttpContext.Response.Cookies.Append(".ROBLOSECURITY", g.ToString(), CookieOption);
                            HttpContext.Response.Cookies.Append(".AlteDex.ROBLOSECURITY", g.ToString(), CookieOption);
                            HttpContext.Response.Cookies.Append(".idtk", g.ToString(), CookieOption);
                            HttpContext.Response.Cookies.Append("RBXSource", "", new CookieOptions { Expires = DateTime.Now.AddDays(-1),Path = "/"});
                            HttpContext.Response.Headers.Append("Set-Cookie", ".ROBLOSECURITY"+"; SameSite=Lax; Domain=www.velvotor.example; Path=/");
                            HttpContext.Response.Headers.Append("Set-Cookie", ".AlteDex.ROBLOSECURITY" + "; SameSite=Lax; Domain=.velvotor.example; Path=/");
                            HttpContext.Response.Headers.Append("Set-Cookie", ".idtk" + "; SameSite=Lax; Domain=www.velvotor.example; Path=/");
                            HttpContext.Response.Headers.Append("Set-Cookie" ,"RBXSource=; SameSite=Lax; Domain=www.velvotor.example; Path=/");

                            var conn2 = DatabaseFramework.connection;
                            string query3 = "SELECT * FROM users WHERE id = @id";
                            NpgsqlCommand cmd3 = new NpgsqlCommand(query3, conn2);
                            cmd3.Parameters.AddWithValue("@id", userId);
                            var reader4 = cmd3.ExecuteReader();
                            while (reader4.Read())
                            {
                                if (DateTime.Parse(reader4["NextWeekEvent"].ToString()) < DateTime.Now.ToUniversalTime())
                                {
                                    conn2.Close();
                                    conn2 = DatabaseFramework.unsafeConnection;
                                    string query2003111839 = "UPDATE users SET NextWeekEvent = @NextWeekEvent where id = @Id";
                                    NpgsqlCommand cmd30122021 = new NpgsqlCommand(query2003111839, conn2);
                                    cmd30122021.Parameters.AddWithValue("@Id", userId);
                                    cmd30122021.Parameters.AddWithValue("@NextWeekEvent", DateTime.Now.AddDays(7));
                                    cmd30122021.ExecuteNonQuery();
                                    conn2.Close();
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
                                        HttpContext.Response.Redirect("/WeeklyF10.aspx");
                                        return new ContentResult();
                                    }
                                    
                                }
                                else
                                {
                                    if (ReturnUrl != "https://www.velvotor.example/signup")
                                    {
                                        conn.Close();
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
                                        conn.Close();
                                        return RedirectPermanent("/");
                                    }
                                }
                            }
                            conn2.Close();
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

                            return LocalRedirect("/Login/Default.aspx");
                        }
                    }
                    else
                    {
                        return LocalRedirect("/Login/Default.aspx");
                    }
                }
                conn.Close();
                return LocalRedirect("/Login/Default.aspx");
            } catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return LocalRedirect("/Login/Default.aspx");
            }
        }
    }
}

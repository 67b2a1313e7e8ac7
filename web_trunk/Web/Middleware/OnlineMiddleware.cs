/*
 * Before passing the request on, sets users.lastonline to the current UTC time when the
 * .ROBLOSECURITY cookie names an existing session, and deletes the cookie when it is present but
 * matches no session. Requests without the cookie pass through unchanged.
 */
using Dapper;
using Npgsql;
using web_trunk.Web.Framework.Website;
using Microsoft.AspNetCore.Http;

namespace web_trunk.Web.Middleware
{
    public class OnlineMiddleware
    {
        private readonly RequestDelegate _next;

        public OnlineMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            var cookie = context.Request.Cookies[".ROBLOSECURITY"];
            // A missing cookie is checked as an empty string, so DoesSessionExist is never given
            // null.
            if (UserFramework.DoesSessionExist(cookie ?? ""))
            {

                var now = DateTime.UtcNow;
                // Formatting and parsing back with the same six-digit fraction pattern truncates
                // the time to whole microseconds.
                string onlineAt = now.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz");
                DateTime parsedOnline = DateTime.ParseExact(onlineAt, "yyyy-MM-dd HH:mm:ss.ffffffzzz", null);

                DatabaseFramework.connection.Execute(
                    "UPDATE users SET lastonline = :time WHERE id = :uid",
                    new
                    {
                        time = parsedOnline,
                        uid = (long)UserFramework.GetUserIdFromCookie(cookie)
                    }
                );
            }
            else if (cookie != null)
            {
                // Only the response is affected: the browser is told to drop the cookie, but this
                // request still carries it into later middleware.
                context.Response.Cookies.Delete(".ROBLOSECURITY");
            }

            await _next(context);
        }
    }
}

/*
 * Maps a session cookie to a user row and fills the page model's identity fields, balance and a
 * short balance label. The GET handler then either renders the page or sends the visitor to the
 * site root.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Npgsql;
using web_trunk.Framework.Rendering;
using web_trunk.Web.Framework.Website;
using Dapper;
using web_trunk.Web.Framework;
using web_trunk.Web.Framework.Models;

namespace web_trunk.Pages.Models
{
    public partial class AuthenticationModel
    {
        public string AbbreviatedRobux { get; set; }

        /// <summary>
        /// Returns false when a user row matched and every field below was filled. Returns true
        /// when none matched, after clearing CurrentRobux to null. The balance is read from
        /// user_currency by the same cookie.
        /// </summary>
        private bool Setup003(string userCookie)
        {
            using var conn = DatabaseFramework.connection;

            var result = conn.QueryFirstOrDefault(@"
        SELECT id, username, thumbnail_image, headshot_image
        FROM users 
        WHERE cookie = @cookie
        LIMIT 1
    ", new { cookie = userCookie });

            if (result != null)
            {
                ViewData["UserSession"] = result.id;
                ViewData["username"] = result.username;

                var currentRobux = conn.ExecuteScalar<long>(@"
            SELECT current_robux
            FROM user_currency
            WHERE cookie = @cookie
        ", new { cookie = userCookie });

                CurrentRobux = currentRobux;
                bIsAuthenticated = true;
                username = result.username;
                userId = result.id;

                // The tests run out of order, so the ranges resolve like this: under 1000 is shown
                // whole (950 → "950"); 1000 to 9999 is shown as k with one decimal (2500 →
                // "2.5k"); 10,000 to 9,999,999 falls to the last branch as k (250000 → "250k");
                // from 10,000,000 it is mil (12345678 → "12.3mil"); bln starts at 1e9 and tril at
                // 1e12.
                if (currentRobux < 1000)
                    AbbreviatedRobux = $"{(float)currentRobux:#,0}";
                else if (currentRobux < 10000)
                    AbbreviatedRobux = $"{(float)currentRobux / 1000:#,0.#}k";
                else if (currentRobux >= 1000000000000)
                    AbbreviatedRobux = $"{(float)currentRobux / 1000000000000:#,0.#}tril";
                else if (currentRobux >= 1000000000)
                    AbbreviatedRobux = $"{(float)currentRobux / 1000000000:#,0.#}bln";
                else if (currentRobux >= 10000000)
                    AbbreviatedRobux = $"{(float)currentRobux / 1000000:#,0.#}mil";
                else
                    AbbreviatedRobux = $"{(float)currentRobux / 1000:#,0.#}k";

                ThumbnailImageUrl = result.thumbnail_image != null ? result.thumbnail_image.ToString() : "na:error_thumbnail";
                HeadshotImageUrl = result.headshot_image != null ? result.headshot_image.ToString() : "na:error_headshot";

                return false;
            }

            CurrentRobux = null;
            return true;
        }

        public IActionResult OnGet()
        {
            if (HttpContext.Request.Cookies.ContainsKey(SessionHandler.IdentityName))
            {
                var CookieValue = HttpContext.Request.Cookies[SessionHandler.IdentityName];
                // Any Setup result other than true redirects to "/". A request without the cookie
                // renders the page directly.
                if (Setup(CookieValue) != true)
                {
                    return LocalRedirect("/");
                }
            }
            return Page();
        }


    }
}

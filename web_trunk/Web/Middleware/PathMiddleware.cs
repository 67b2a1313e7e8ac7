/*
 * Filters requests by host, path and login state, and supplies the User-Agent tests that tell game
 * clients from browsers. Invoke answers 204 with an empty body when the Host equals
 * Settings.CurrentRccIp, permanently redirects URLs containing repeated slashes to the collapsed
 * path, and redirects browsers without a logged-in session to / unless the path is one of a set of
 * open routes. IsRoblox, which ErrorMiddleware also calls, accepts mobile app agents, or WinInet
 * and Darwin agents whose Requester header contains Client or Server.
 */
using System.Text.RegularExpressions;
using web_trunk.Web.Framework.Website;
using Microsoft.AspNetCore.Http;
namespace web_trunk.Web.Middleware
{
    public class PathMiddleware
    {
        private readonly RequestDelegate _next;

        public PathMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            var request = context.Request;
            var response = context.Response;

            var CookieValues = request.Cookies[".ROBLOSECURITY"];
            String Path = request.Path;
            var Host = request.Host;

            var isRoblox = IsRoblox(context.Request);
            // Host.Value includes the port when one is sent, so the setting must match host and
            // port exactly; this request ends here without reaching _next.
            if (Host.Value == Settings.CurrentRccIp)
            {
                response.Clear();
                response.StatusCode = 204;
                return;
            }

            var RawUrl = Path ?? "";

            // Collapses each run of slashes into one, so //games///list becomes /games/list; the
            // 301 redirect keeps the scheme, host and query string.
            var NewPath = Regex.Replace(RawUrl, @"\/+", "/");
            if (RawUrl != NewPath)
            {
                response.Redirect($"{request.Scheme}://{request.Host}{NewPath}{request.QueryString}", true);
                return;
            }

            // Game clients skip the login check entirely.
            if (!isRoblox)
            {
                // A missing cookie short-circuits before IsLoggedIn. On the open routes below,
                // only /newlogin is compared case-insensitively, the rest must match exactly, and
                // /Setting/ and the installer path match anywhere in the path.
                if (String.IsNullOrEmpty(CookieValues) || !UserFramework.IsLoggedIn(context.Request))
                {

                    // we don't want user interaction so just redirect the user on their merry way
                    if (RawUrl.ToLower() != "/newlogin" && Path != "/login" && Path != "/" && Path != "/api/v1/users/signup" && !RawUrl.Contains("/Setting/") && Path != "/version" && !Path.Contains("install/GetInstallerCdns.ashx") && Path != "/GetCurrentClientVersionUpload/" && Path != "/device/initialize" && Path != "/moderation/v2/filtertext" && Path != "/catalog/items")
                    {

                        response.Redirect("/", true);
                    }
                }
            }

            await _next(context);
        }
        public static bool IsMobile(HttpRequest Request)
        {
            var HeaderValues = Request.Headers;
            var UserAgentValue = HeaderValues["User-Agent"].ToString();


            // The Android agent is matched case-sensitively, the iOS agent case-insensitively.
            return UserAgentValue.Contains("ROBLOX Android App") || UserAgentValue.ToLower().Contains("roblox ios app");

        }
        /// <summary>
        /// Applies the same WinInet and Darwin test as IsRoblox, but without the mobile check or
        /// the Requester header.
        /// </summary>
        public static bool CanBypassAuth(HttpRequest req)
        {
            var HeaderValues = req.Headers;

            var isWinInet = HeaderValues["User-Agent"].ToString().Contains("Roblox/WinInet");
            var isDarwin = HeaderValues["User-Agent"].ToString().Contains("Roblox/Darwin");
            var IsRoblox = isWinInet || isDarwin;

            if (IsRoblox) return true;
            return false;
        }
        public static bool IsRoblox(HttpRequest Request)
        {
            if (IsMobile(Request)) return true;

            var HeaderValues = Request.Headers;
            var isWinInet = HeaderValues["User-Agent"].ToString().Contains("Roblox/WinInet");
            var isDarwin = HeaderValues["User-Agent"].ToString().Contains("Roblox/Darwin");
            if (HeaderValues.ContainsKey("User-Agent") & (isWinInet || isDarwin))
            {
                // A desktop game agent counts only when Requester contains Client or Server; a
                // missing header reads as an empty string and yields false.
                if (HeaderValues["Requester"].ToString().Contains("Client"))
                {
                    return true;
                }
                else
                {
                    if (HeaderValues["Requester"].ToString().Contains("Server"))
                        return true;

                    return false;
                }

            }
            return false;
        }
    }
}

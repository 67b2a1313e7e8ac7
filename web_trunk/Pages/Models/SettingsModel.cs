/*
 * Builds AuthModel from the session cookie on each GET so the settings page can use it.
 */
using BCrypt.Net;
using web_trunk.Web.Framework.Roblox;
using web_trunk.Web.Framework.Website;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Npgsql;

namespace web_trunk.Pages.Models
{
    public partial class SettingsModel : PageModel
    {
        public AuthenticationModel AuthModel;

        public void OnGet()
        {
            AuthModel = new AuthenticationModel();
            // The page renders whatever Setup returns.
            AuthModel.Setup(Request.Cookies[".ROBLOSECURITY"] ?? "");
        }
    }
}

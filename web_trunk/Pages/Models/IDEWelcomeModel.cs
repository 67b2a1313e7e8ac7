/*
 * Renders the IDE welcome page after building AuthModel from the session cookie.
 */
using BCrypt.Net;
using web_trunk.Web.Framework.Roblox;
using web_trunk.Web.Framework.Website;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Npgsql;

namespace web_trunk.Pages.Models
{
    public partial class IDEWelcomeModel : PageModel
    {
        public string username { get; set; }
        public long? UserId { get; set; }

        public AuthenticationModel AuthModel;

        public IActionResult OnGet()
        {
            AuthModel = new AuthenticationModel();
            // Setup's result is ignored, so the page renders whether or not the cookie
            // authenticates.
            AuthModel.Setup(Request.Cookies[".ROBLOSECURITY"] ?? "");

            return Page();
        }
    }
}

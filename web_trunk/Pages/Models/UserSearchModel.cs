/*
 * Builds AuthModel from the session cookie and keeps the search keyword for the page.
 */
using BCrypt.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Npgsql;

namespace web_trunk.Pages.Models
{
    public partial class UserSearchModel : PageModel
    {
        public string word { get; private set; } = "";

        public AuthenticationModel AuthModel;

        public void OnGet(string keyword)
        {
            AuthModel = new AuthenticationModel();
            AuthModel.Setup(Request.Cookies[".ROBLOSECURITY"] ?? "");
            // If the request has no keyword value, model binding passes null, which replaces the
            // empty default.
            word = keyword;
        }
    }
}

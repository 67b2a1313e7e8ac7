/*
 * Restricts an admin page to staff. Both handlers first call Validate, which rebuilds AuthModel
 * from the session cookie and then checks that the session exists and that the cookie's user id is
 * in AdminFramework.Staff. Validate also fills userId and username. GET loads the user's headshot
 * URL and renders the page, POST redirects back to /Admi, and a failed check sends either one to a
 * 403 error page.
 */
using BCrypt.Net;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Npgsql;

namespace web_trunk.Pages.Models.Admi
{
    public partial class AdmiModel : PageModel
    {
        public string inviteKey { get; set; } = "";
        public string username { get; set; }
        public string userHeadshotUrl { get; set; } = "";
        public long userId { get; set; }
        public bool isGenerating { get; set; }

        public AuthenticationModel AuthModel { get; set; } = new AuthenticationModel();

        private bool Validate()
        {
            AuthModel = new AuthenticationModel();
            // A missing cookie is passed as an empty string, so Setup always receives a non-null
            // value.
            bool authenticated = AuthModel.Setup(Request.Cookies[".ROBLOSECURITY"] ?? "");

            string cookie = Request.Cookies[".ROBLOSECURITY"];

            long[] staffList = AdminFramework.Staff;
            // The checks short-circuit from left to right, so GetUserIdFromCookie is only called
            // once the session is known to exist.
            if (authenticated == false || cookie == null || string.IsNullOrEmpty(cookie) || UserFramework.DoesSessionExist(cookie) == false || !staffList.Contains((long)UserFramework.GetUserIdFromCookie(cookie)))
            {
                return false;
            }

            // OnGet reads userId for the headshot, so it has to be set here before Validate
            // returns true.
            userId = (long)UserFramework.GetUserIdFromCookie(cookie);
            if (staffList.Contains(userId) == false)
            {
                return false;
            }

            username = UserFramework.GetUsernameByUserId(userId);
            return true;
        }

        public IActionResult OnGet()
        {
            if (!Validate())
                return Redirect("/request-error?code=403");

            // profile photo
            userHeadshotUrl = AvatarFramework.GetUserHeadshotImage(userId);

            return Page();
        }

        public IActionResult OnPost()
        {
            if(!Validate())
                return Redirect("/request-error?code=403");

            return RedirectToPage("/Admi");
        }
    }
}

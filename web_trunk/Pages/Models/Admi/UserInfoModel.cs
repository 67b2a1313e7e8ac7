/*
 * Backs a staff-only page that shows one player's account details. Validate turns the session
 * cookie into a staff member's id and runs first in both handlers; if it fails, the handler
 * redirects to the 403 error page. OnGet then checks that the requested player exists and fills
 * the string properties the page renders, using the various framework lookups. OnPost only
 * re-checks access and goes back to the admin page.
 */
using BCrypt.Net;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Roblox;
using web_trunk.Web.Framework.Website;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Npgsql;

namespace web_trunk.Pages.Models.Admi
{
    public class UserInfoModel : PageModel
    {
        public string inviteKey { get; set; } = "";
        public string username { get; set; }
        public string userHeadshotUrl { get; set; } = "";
        public string UserThumbnail { get; set; } = "";
        public string joinDate { get; set; } = "";
        public string? onlineAt { get; set; } = "";
        public string accountStatus { get; set; } = "";
        public string membership { get; set; } = "";
        public string robux { get; set; } = "";
        /// <summary>
        /// Id of the signed-in staff member, set by Validate; kept apart from playerId, which is
        /// the account being viewed.
        /// </summary>
        public long userId { get; set; }
        public long playerId { get; set; }
        public string description { get; set; } = "";
        public bool isGenerating { get; set; }

        public AuthenticationModel AuthModel { get; set; } = new AuthenticationModel();

        private bool Validate()
        {
            AuthModel = new AuthenticationModel();
            // A missing cookie is passed as an empty string so Setup still runs; the null cookie
            // is rejected in the check below.
            bool authenticated = AuthModel.Setup(Request.Cookies[".ROBLOSECURITY"] ?? "");

            string cookie = Request.Cookies[".ROBLOSECURITY"];

            long[] staffList = AdminFramework.Staff;
            // Access needs all of these: Setup succeeded, the cookie is present and non-empty, its
            // session exists, and its user id is in the staff list.
            if (authenticated == false || cookie == null || string.IsNullOrEmpty(cookie) || UserFramework.DoesSessionExist(cookie) == false || !staffList.Contains((long)UserFramework.GetUserIdFromCookie(cookie)))
            {
                return false;
            }

            userId = (long)UserFramework.GetUserIdFromCookie(cookie);
            if (staffList.Contains(userId) == false)
            {
                return false;
            }

            username = UserFramework.GetUsernameByUserId(userId);
            return true;
        }

        public async Task<IActionResult> OnGet(long UserId)
        {
            // Stored before Validate, which overwrites userId but never touches playerId.
            playerId = UserId;
            if (!Validate())
                return Redirect("/request-error?code=403");

            // non validation
            if (await UserFramework.DoesUserExist(playerId) == false)
                return Redirect("/request-error?code=404");

            // profile photo
            userHeadshotUrl = AvatarFramework.GetUserHeadshotImage(userId);

            // user thumbnail
            UserThumbnail = AvatarFramework.GetUserAvatarImage(playerId);

            // join date
            joinDate = UserFramework.GetJoinDateByUserId(playerId);

            // last online
            onlineAt = UserFramework.GetLastOnlineByUserId(playerId, true);
            // account status
            AccountStatus accountstatus = (AccountStatus)UserFramework.GetUserAccountStatusInt(playerId);
            // Enum.GetName returns null when the stored integer matches no AccountStatus member,
            // so accountStatus can end up null here.
            accountStatus = Enum.GetName(typeof(AccountStatus), accountstatus);

            // membership
            membership = UserFramework.GetUserMembership(playerId);

            // robux
            robux = EconomyFramework.GetRobuxFromUserId(playerId).ToString("N0");

            // description
            description = UserFramework.GetUserDescriptionByUserId(playerId);

            return Page();
        }
        public IActionResult OnPost()
        {
            if (!Validate())
                return Redirect("/request-error?code=403");

            // A post does no work beyond the access check and sends the staff member back to the
            // admin page.
            return RedirectToPage("/Admi");
        }
    }
}

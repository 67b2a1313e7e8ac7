using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models
{
    public partial class HomeModel : PageModel
    {
        public long? FriendCount { get; set; }
        public string MembershipHtml {  get; set; }
        public List<long> newest9Friends { get; set; } = new List<long>();

        public AuthenticationModel AuthModel;
        public async Task<long> GetFriendCount(long userId) {
            return await FriendFramework.GetUserFriendCount(userId);
        }

        public string GetMembershipHtml(long userId)
        {
            string membership = UserFramework.GetUserMembership(userId);
            switch (membership)
            {
                case "BuildersClub":
                    return "icon-bc";
                case "TurboBuildersClub":
                    return "icon-tbc";
                case "OutrageousBuildersClub":
                    return "icon-obc";
                default:
                    return null;
            }
        }

        public object Feeds;

        public async Task<IActionResult> OnGet(long code)
        {
            AuthModel = new AuthenticationModel();
            bool IsSessionValid = AuthModel.Setup(Request.Cookies[".ROBLOSECURITY"] ?? "");
            if (IsSessionValid && AuthModel.bIsAuthenticated)
            {
                Feeds = UserFramework.GetAllUserFeeds();
                MembershipHtml = GetMembershipHtml(AuthModel.userId);
                FriendCount = await GetFriendCount(AuthModel.userId);
                newest9Friends = await FriendFramework.GetHomePageSortedFriends(AuthModel.userId);
                return Page();

            }
            return Redirect("/NewLogin");
        }
    }
}

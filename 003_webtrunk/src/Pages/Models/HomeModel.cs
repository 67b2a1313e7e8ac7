using web_trunk.Pages.Models.APIs;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models;

public class HomeModel : PageModel
{
    public AuthenticationModel AuthModel;
    public dynamic Feeds;
    public List<long> newest9Friends { get; set; } = new List<long>();
    public long? FriendCount { get; set; }
    public string MembershipHtml { get; set; }

    public async Task<long> GetFriendCount(long userId)
    {
        var friendCount = await DatabaseConns.FriendData.FetchFriendCountFromDatabase(userId);
        return friendCount;
    }

    public string GetMembershipHtml(long userId) => FetchUserService.GetMembershipHtml(userId);

    public async Task<IActionResult> OnGet(long code)
    {
        AuthReturn authReturn = await AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite);
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        var userId = (long)AuthModel.userInfo.id;
        FriendCount = await GetFriendCount(userId);
        newest9Friends = await DatabaseConns.FriendData.FetchNewest9FriendsFromDatabase(userId);
        MembershipHtml = GetMembershipHtml((long)AuthModel.userInfo.id);

        var feedDynamic = DatabaseConns.FeedService.FetchLatestFeeds();
        Feeds = feedDynamic;
        return Page();
    }
}

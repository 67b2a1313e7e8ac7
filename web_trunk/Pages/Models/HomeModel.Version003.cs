/*
 * Builds the signed-in user's home page. After website authentication it loads the friend count,
 * the newest nine friends, the membership HTML and the latest feeds into page properties.
 * GetFriendCount003 and GetMembershipHtml003 pass straight through to the database and the user
 * service.
 */
using web_trunk.Pages.Models.APIs;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models;

public partial class HomeModel
{

    private async Task<long> GetFriendCount003(long userId)
    {
        return await DatabaseConns.FriendData.FetchFriendCountFromDatabase(userId);
    }

    private string GetMembershipHtml003(long userId) => FetchUserService.GetMembershipHtml(userId);

    private async Task<IActionResult> OnGet003(long code)
    {
        AuthReturn authReturn = await AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite);
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        var userId = AuthModel.userInfo.id;
        FriendCount = await GetFriendCount(userId);
        newest9Friends = await DatabaseConns.FriendData.FetchNewest9FriendsFromDatabase(userId);
        MembershipHtml = GetMembershipHtml(AuthModel.userInfo.id);

        // Unlike the friend lookups above, the feed fetch takes no user id.
        Feeds = DatabaseConns.FeedService.FetchLatestFeeds();
        return Page();
    }
}

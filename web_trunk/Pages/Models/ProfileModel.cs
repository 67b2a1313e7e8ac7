/*
 * Builds what a profile page shows for the user given by userId, as seen by the signed-in viewer.
 * OnGet first authenticates and returns the redirect when one is required. It then loads the
 * profiled user's record and fills the bound properties: friendship state, counts, membership
 * markup, online icon, pending friend requests, newest friends and current game. These lookups go
 * through the shared DatabaseConns services and are awaited one after another.
 */
using Microsoft.AspNetCore.Html;
using web_trunk.Web.Framework.Utilities;
using web_trunk.Web.Framework.Website;
using web_trunk.Pages.Models.APIs;

namespace web_trunk.Pages.Models;

public class ProfileModel : PageModel
{
    public AuthenticationModel AuthModel = new();
    /// <summary>
    /// Maps the user's online state to an icon class name: icon_online when the websocket service
    /// reports them online, otherwise icon_offline.
    /// </summary>
    public async static Task<string> GetProfileHtmlStatus(long uid)
    {
        bool online = await DatabaseConns.WebSocketService.IsUserOnline(uid);
        if (online)
        {
            return "icon_online";
        }
        else
        {
            return "icon_offline";
        }
    }
    public string username { get; set; }
    public string userBio { get; set; }
    public long? FriendsCount { get; set; }
    public long? FollowersCount { get; set; }
    public long? FollowingsCount { get; set; }
    public string ThumbnailImageUrl { get; set; }
    public string HeadshotImageUrl { get; set; }
    public long UserId { get; set; }
    public string JoinDate { get; set; }
    public string MembershipHtml { get; set; }
    public string ProfileIconStatus { get; set; }
    public bool isOnline { get; set; }
    public bool isOwnProfile { get; set; }
    public bool recievingFriendRequest { get; set; }
    public bool sentFriendRequest { get; set; }
    public bool canSendFriendRequest { get; set; }
    public List<long> newest9Friends { get; set; } = new List<long>();
    public long? placeId { get; set; }
    public string placeName { get; set; }
    /// <summary>
    /// There is no backing field, so each read starts a new fetch and blocks the calling thread
    /// until it completes.
    /// </summary>
    public dynamic wearingAssets 
    {
        get 
        {
            return APIServices.FetchUserService.FetchBodyAssets(UserId).GetAwaiter().GetResult();
        }
    }
    public bool IsFriend { get; set; }
    public string GetMembershipHtml(long userId) => APIServices.FetchUserService.GetMembershipHtml(userId);

    public async Task<IActionResult> OnGet(long userId)
    {
        AuthReturn authReturn = await AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite);
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        // This must follow authentication, because the viewer's id comes from the user info that
        // authentication loads.
        isOwnProfile = userId == AuthModel.userInfo.id;

        UserData profileUser = DatabaseConns.GlobalUserInfo.FetchUserInfoFromDatabase(userId);
        // An unknown id ends the request with 404 before any other lookup runs.
        if (profileUser == null) return NotFound();
        username = profileUser.username;
        userBio = profileUser.blurb;
        this.UserId = userId;
        // A null creation date leaves JoinDate null rather than throwing.
        JoinDate = profileUser.creation_date?.ToString("MM/dd/yyyy");
        bool isCurrentFriend = await DatabaseConns.FriendData.IsCurrentlyFriends(userId, AuthModel.userInfo.id);
        // Viewing your own profile never marks you as your own friend.
        if (!isOwnProfile && isCurrentFriend)
        {
            this.IsFriend = true;
        }

        FriendsCount = await DatabaseConns.FriendData.FetchFriendCountFromDatabase(userId);
        // Follower and following counts are always reported as zero.
        this.FollowersCount = 0;
        this.FollowingsCount = 0;

        this.MembershipHtml = GetMembershipHtml(userId);
        this.ProfileIconStatus = await GetProfileHtmlStatus(userId);

        // isOnline describes the viewer, not the profiled user, and is false whenever the session
        // holds no SessionId.
        if (HttpContext.Session.GetString("SessionId")==null)
            this.isOnline = false;
        else
            this.isOnline = await DatabaseConns.WebSocketService.IsUserOnline(AuthModel.userInfo.id);

        if (isOwnProfile == false)
        {
            // Argument order sets the direction: this checks for a request from the profiled user
            // to the viewer, which also flags new messages.
            recievingFriendRequest = await DatabaseConns.FriendData.CheckFriendRequestSent(userId, AuthModel.userInfo.id);
            if (recievingFriendRequest)
            {
                ViewData["NewMessages"] = true;
            }
            // The reversed order checks for a request the viewer already sent to the profiled
            // user.
            sentFriendRequest = await DatabaseConns.FriendData.CheckFriendRequestSent(AuthModel.userInfo.id, userId);
            canSendFriendRequest = await DatabaseConns.FriendData.CheckIfCanSendFriendRequest(AuthModel.userInfo.id, userId);
        }

        newest9Friends = await DatabaseConns.FriendData.FetchNewest9FriendsFromDatabase(userId);
        // A place id comes back only when the profiled user is in a game; null leaves placeId and
        // placeName unset.
        var inGamePlaceId = await DatabaseConns.FriendData.IsUserInGame(userId, this.AuthModel.userInfo.id);
        if (inGamePlaceId != null)
        {
            var assetData = DatabaseConns.AssetData.FetchAssetInfoFromDatabase((long)inGamePlaceId);
            this.placeId = (long)inGamePlaceId;
            this.placeName = (string)assetData.name;
        }

        // Prevent ViewData["NewMessages"] from staying
        ViewData["NewMessages"] = DatabaseConns.PersonalMessages.FetchNewCountFromDatabase(AuthModel.userInfo.id) > 0;

        return Page();
    }
}

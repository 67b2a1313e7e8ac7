using System.Net;
using System.Text;
using System.Text.Json;

namespace web_trunk.Tests;

// Profiles, friends and user search.
[Collection("web_trunk")]
public class FriendsTests(WebTrunk site)
{
    // a call of api/friends/<action> as the profile and friends pages make it
    async Task<(HttpStatusCode status, string body)> Friends(string cookie, string action, long targetUserId)
    {
        var response = await site.Browser(cookie).PostAsync($"/api/friends/{action}",
            new StringContent($"{{\"targetUserID\":{targetUserId}}}", Encoding.UTF8, "application/json"));
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    static string FriendButton(string profile) => profile.Split("id=\"friend-button\" data-state=\"")[1].Split('"')[0];

    static long[] FriendsOf(long userId)
        => WebTrunk.Scalar<long[]>("SELECT friends FROM user_friend WHERE user_id = @id", ("id", userId)) ?? [];

    static long PendingRequests(long recipientId)
        => WebTrunk.Scalar<long>("SELECT count(*) FROM user_friend_request WHERE recipient_id = @id", ("id", recipientId));

    [Fact]
    public async Task TheProfileShowsTheUserAndTheFriendButtonInTheStateThatFits()
    {
        var (aId, aName, aCookie) = await site.NewUser();
        var (bId, bName, bCookie) = await site.NewUser();
        WebTrunk.Scalar<object>("UPDATE users SET description = @d WHERE id = @id", ("d", "bio of " + bName), ("id", bId));

        var profile = await site.Browser(aCookie).GetStringAsync($"/users/{bId}/profile");
        Assert.Contains($"<h1 id=\"username\">{bName}</h1>", profile);
        Assert.Contains($"<span id=\"join-date\">{WebTrunk.Scalar<DateTime>("SELECT joindate FROM users WHERE id = @id", ("id", bId)):MM/dd/yyyy}</span>", profile);
        Assert.Contains($"<p id=\"bio\">bio of {bName}</p>", profile);
        Assert.Contains("class=\"icon_online\">Online", profile);
        Assert.Contains("<span id=\"friend-count\">0</span>", profile);
        Assert.Equal("none", FriendButton(profile));
        Assert.Equal("own", FriendButton(await site.Browser(aCookie).GetStringAsync($"/users/{aId}/profile")));

        await Friends(aCookie, "sendfriendrequest", bId);
        Assert.Equal("sent", FriendButton(await site.Browser(aCookie).GetStringAsync($"/users/{bId}/profile")));
        Assert.Equal("received", FriendButton(await site.Browser(bCookie).GetStringAsync($"/users/{aId}/profile")));

        await Friends(bCookie, "acceptfriendrequest", aId);
        profile = await site.Browser(aCookie).GetStringAsync($"/users/{bId}/profile");
        Assert.Equal("friends", FriendButton(profile));
        Assert.Contains("<span id=\"friend-count\">1</span>", profile);
        Assert.Contains($"<a href=\"/users/{aId}/profile\">{aName}</a>", profile.Split("id=\"newest-friends\"")[1]);
    }

    [Fact]
    public async Task AnUnknownUsersProfileGoesToTheNotFoundPage()
    {
        var (_, _, cookie) = await site.NewUser();
        var response = await site.Browser(cookie).GetAsync($"/users/{long.MaxValue}/profile");
        Assert.Equal("/request-error?code=404", response.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task AnAcceptedRequestMakesFriendsAndRemoveFriendEndsIt()
    {
        var (aId, _, aCookie) = await site.NewUser();
        var (bId, _, bCookie) = await site.NewUser();

        Assert.Equal(HttpStatusCode.OK, (await Friends(aCookie, "sendfriendrequest", bId)).status);
        Assert.Equal(1, PendingRequests(bId));
        Assert.Equal(HttpStatusCode.OK, (await Friends(bCookie, "acceptfriendrequest", aId)).status);
        Assert.Equal(0, PendingRequests(bId));
        Assert.Equal([bId], FriendsOf(aId));
        Assert.Equal([aId], FriendsOf(bId));

        Assert.Equal(HttpStatusCode.OK, (await Friends(aCookie, "removefriend", bId)).status);
        Assert.Empty(FriendsOf(aId));
        Assert.Empty(FriendsOf(bId));
    }

    [Fact]
    public async Task DeclineAllClearsTheRequestsToTheUserOnly()
    {
        var (aId, _, aCookie) = await site.NewUser();
        var (_, _, bCookie) = await site.NewUser();
        var (cId, _, cCookie) = await site.NewUser();
        await Friends(bCookie, "sendfriendrequest", aId);
        await Friends(cCookie, "sendfriendrequest", aId);
        await Friends(bCookie, "sendfriendrequest", cId);

        var response = await site.Browser(aCookie).PostAsync("/api/friends/declineallfriendrequests", null);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(0, PendingRequests(aId));
        Assert.Equal(1, PendingRequests(cId));
    }

    [Fact]
    public async Task ARequestToYourselfIsRefused()
    {
        var (id, _, cookie) = await site.NewUser();
        Assert.Equal((HttpStatusCode.BadRequest, "{\"code\":400,\"message\":\"You cannot friend yourself.\"}"), await Friends(cookie, "sendfriendrequest", id));
        Assert.Equal(0, PendingRequests(id));
    }

    [Fact]
    public async Task ASecondRequestIsRefusedEitherWay()
    {
        var (aId, _, aCookie) = await site.NewUser();
        var (bId, _, bCookie) = await site.NewUser();
        await Friends(aCookie, "sendfriendrequest", bId);

        Assert.Equal((HttpStatusCode.BadRequest, "{\"code\":400,\"message\":\"You already sent this user a friend request.\"}"), await Friends(aCookie, "sendfriendrequest", bId));
        Assert.Equal((HttpStatusCode.BadRequest, "{\"code\":400,\"message\":\"You already have a pending friend request from this user.\"}"), await Friends(bCookie, "sendfriendrequest", aId));
        Assert.Equal(1, PendingRequests(bId));
        Assert.Equal(0, PendingRequests(aId));
    }

    [Fact]
    public async Task ARequestPastTheFriendCapIsRefused()
    {
        var (aId, _, aCookie) = await site.NewUser();
        var (bId, _, _) = await site.NewUser();
        var (cId, _, _) = await site.NewUser();
        void SetFriendCount(int count) => WebTrunk.Scalar<object>(
            "INSERT INTO user_friend (user_id, friends) VALUES (@id, array(SELECT -generate_series(1, @n)::bigint)) ON CONFLICT (user_id) DO UPDATE SET friends = excluded.friends",
            ("id", aId), ("n", count));

        SetFriendCount(199);
        Assert.Equal(HttpStatusCode.OK, (await Friends(aCookie, "sendfriendrequest", bId)).status);

        SetFriendCount(200);
        Assert.Equal((HttpStatusCode.BadRequest, "{\"code\":400,\"message\":\"You have too many friends.\"}"), await Friends(aCookie, "sendfriendrequest", cId));
        Assert.Equal(0, PendingRequests(cId));
    }

    [Fact]
    public async Task AcceptWithoutARequestAndRemovingANonFriendAreRefused()
    {
        var (aId, _, aCookie) = await site.NewUser();
        var (bId, _, bCookie) = await site.NewUser();
        await Friends(aCookie, "sendfriendrequest", bId);

        Assert.Equal((HttpStatusCode.BadRequest, "{\"code\":400,\"message\":\"You do not have an incoming friend request from this user.\"}"), await Friends(aCookie, "acceptfriendrequest", bId));
        Assert.Equal((HttpStatusCode.BadRequest, "{\"success\":false,\"message\":\"You are not friends with the user.\"}"), await Friends(bCookie, "removefriend", aId));
        Assert.Empty(FriendsOf(aId));
        Assert.Equal(1, PendingRequests(bId));
    }

    [Fact]
    public async Task TheFriendsListsAnswerTheFriendsAndRequestsThatExist()
    {
        var (aId, aName, aCookie) = await site.NewUser();
        var (bId, bName, bCookie) = await site.NewUser();
        var (cId, _, cCookie) = await site.NewUser();
        await Friends(aCookie, "sendfriendrequest", bId);
        await Friends(bCookie, "acceptfriendrequest", aId);
        await Friends(cCookie, "sendfriendrequest", aId);
        var browser = site.Browser(aCookie);

        var page = await browser.GetStringAsync($"/users/{aId}/friends");
        Assert.Contains($"<h1>{aName}'s friends</h1>", page);
        Assert.Contains("id=\"requests\"", page);

        var list = JsonDocument.Parse(await browser.GetStringAsync($"/users/friends/list-json?userId={aId}&friendsType=AllFriends&currentPage=0&pageSize=50&imgHeight=100&imgWidth=100")).RootElement;
        Assert.Equal(1, list.GetProperty("totalFriendsCount").GetInt64());
        Assert.Equal(1, list.GetProperty("totalPages").GetInt32());
        Assert.Equal(bId, list.GetProperty("data")[0].GetProperty("userId").GetInt64());
        Assert.Equal(bName, list.GetProperty("data")[0].GetProperty("username").GetString());

        var requests = JsonDocument.Parse(await browser.GetStringAsync($"/users/friends/list-json?userId={aId}&friendsType=FriendRequests&currentPage=0&pageSize=50&imgHeight=100&imgWidth=100")).RootElement;
        Assert.Equal(cId, Assert.Single(requests.GetProperty("data").EnumerateArray()).GetProperty("userId").GetInt64());

        var unknownType = JsonDocument.Parse(await browser.GetStringAsync($"/users/friends/list-json?userId={aId}&friendsType=Followers&currentPage=0&pageSize=50&imgHeight=100&imgWidth=100")).RootElement;
        Assert.Empty(unknownType.GetProperty("data").EnumerateArray());

        Assert.Equal($"/users/{aId}/friends", (await browser.GetAsync("/users/friends")).Headers.Location?.OriginalString);
        Assert.Equal("{\"success\":true,\"count\":1}", await site.GameClient().GetStringAsync($"/user/get-friendship-count?userId={aId}"));
    }

    [Fact]
    public async Task UserSearchFindsUsersByPartOfTheirNameAndNobodyForAStrangeKeyword()
    {
        var (searcherId, _, cookie) = await site.NewUser();
        var (id, name, _) = await site.NewUser();
        var browser = site.Browser(cookie);
        var keyword = name[1..9].ToUpperInvariant();

        Assert.Contains($"value=\"{keyword}\"", await browser.GetStringAsync($"/search/users?keyword={keyword}"));

        var results = JsonDocument.Parse(await browser.GetStringAsync($"/search/users/results?keyword={keyword}&maxRows=12&startIndex=0")).RootElement;
        Assert.Equal(1, results.GetProperty("totalRows").GetInt64());
        var found = results.GetProperty("data")[0];
        Assert.Equal(id, found.GetProperty("id").GetInt64());
        Assert.Equal(name, found.GetProperty("username").GetString());
        Assert.Equal($"/users/{id}/profile", found.GetProperty("profileUrl").GetString());

        var metadata = JsonDocument.Parse(await browser.GetStringAsync($"/search/users/metadata?keyword={keyword}")).RootElement;
        Assert.Equal(searcherId, metadata.GetProperty("userId").GetInt64());
        Assert.Equal("/search/users/results", metadata.GetProperty("api").GetProperty("getSearchResultsApi").GetString());

        var avatar = JsonDocument.Parse(await browser.GetStringAsync($"/search/users/avatar?isHeadshot=true&userIds={id}")).RootElement;
        Assert.Equal(id, Assert.Single(avatar.GetProperty("data").EnumerateArray()).GetProperty("userId").GetInt64());

        Assert.Equal("{\"keyword\":\"zz-nobody-" + keyword + "\",\"startIndex\":0,\"maxRows\":12,\"totalRows\":0,\"data\":[]}",
            await browser.GetStringAsync($"/search/users/results?keyword=zz-nobody-{keyword}&maxRows=12&startIndex=0"));
    }

    [Fact]
    public async Task TheInventoryPageNamesItsUser()
    {
        var (_, _, cookie) = await site.NewUser();
        var (id, name, _) = await site.NewUser();
        Assert.Contains($"<h1>{name}'s inventory</h1>", await site.Browser(cookie).GetStringAsync($"/users/{id}/inventory"));
    }

    [Fact]
    public async Task UserSponsorshipAnswersNoContent()
    {
        var (_, _, cookie) = await site.NewUser();
        var response = await site.Browser(cookie).GetAsync("/user-sponsorship/3");
        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
    }
}

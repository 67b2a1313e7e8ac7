using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using web_trunk.Web;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Tests;

// The calls a running game server (RCCService) and game client make to the site.
[Collection("web_trunk")]
public class GameCallsTests(WebTrunk site)
{
    // RCCService's requests: its user agent and "Requester: Server"
    HttpClient GameServer()
    {
        var client = site.Browser();
        client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("Roblox", "WinInet"));
        client.DefaultRequestHeaders.Add("Requester", "Server");
        return client;
    }

    static long NewAsset(long ownerId, int type, string name)
        => WebTrunk.Scalar<long>("INSERT INTO assets (name, type, owneruserid) VALUES (@n, @t, @o) RETURNING id", ("n", name), ("t", type), ("o", ownerId));

    static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    async Task MakeFriends((long id, string name, string cookie) a, (long id, string name, string cookie) b)
    {
        (await site.Browser(a.cookie).PostAsJsonAsync("/api/friends/sendfriendrequest", new { targetUserID = b.id })).EnsureSuccessStatusCode();
        (await site.Browser(b.cookie).PostAsJsonAsync("/api/friends/acceptfriendrequest", new { targetUserID = a.id })).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task CharacterCallsAnswerTheAvatarTypeColoursAndItemsTheAvatarPageSet()
    {
        var user = await site.NewUser();
        var browser = site.Browser(user.cookie);
        (await browser.PostAsJsonAsync("/my/character.aspx", new
        {
            playerAvatarType = "R6",
            bodyColors = new { headColor3 = 24, torsoColor3 = 23 }
        })).EnsureSuccessStatusCode();
        // the page stores the change after it answers
        for (var i = 0; i < 100 && WebTrunk.Scalar<object>("SELECT torso FROM avatars WHERE userid = @u", ("u", user.id)) is not 23; i++)
            await Task.Delay(100);
        var hat = NewAsset(user.id, 8, "hat");
        (await browser.PostAsync("/My/Character/Equip", new FormUrlEncodedContent(new Dictionary<string, string> { ["assetId"] = hat.ToString() }))).EnsureSuccessStatusCode();

        var server = GameServer();
        var avatar = await Json(await server.GetAsync($"/v1.1/avatar-fetch?userId={user.id}&placeId=1"));
        Assert.Equal("R6", avatar.GetProperty("resolvedAvatarType").GetString());
        var accessory = Assert.Single(avatar.GetProperty("accessories").EnumerateArray());
        Assert.Equal((hat, 8), (accessory.GetProperty("assetId").GetInt64(), accessory.GetProperty("assetType").GetInt32()));
        Assert.Equal((24, 23, 1), (avatar.GetProperty("bodyColors").GetProperty("headColorId").GetInt32(),
            avatar.GetProperty("bodyColors").GetProperty("torsoColorId").GetInt32(), avatar.GetProperty("bodyColors").GetProperty("leftArmColorId").GetInt32()));

        var colours = XElement.Parse(await server.GetStringAsync($"/Asset/BodyColors.ashx?userId={user.id}")).Descendants("int")
            .ToDictionary(e => (string)e.Attribute("name"), e => (int)e);
        Assert.Equal((24, 23, 1), (colours["HeadColor"], colours["TorsoColor"], colours["RightLegColor"]));
    }

    [Fact]
    public async Task CharacterFetchAnswersTheUserAndOnceTheirAvatarImageIsSavedItsUrl()
    {
        var user = await site.NewUser();
        var server = GameServer();
        Assert.Equal($"<Val type=\"int\">{user.id}</Val>", (await server.GetStringAsync($"/Asset/CharacterFetch.ashx?userId={user.id}")).Trim());

        // as the avatar render saves it
        var image = Encoding.ASCII.GetBytes("png of " + user.name);
        Assert.True(await AvatarFramework.SaveUserAvatarStatic(Convert.ToBase64String(image), "Headshot", user.id, user.name));
        var answer = await server.GetStringAsync($"/Asset/CharacterFetch.ashx?userId={user.id}");
        Assert.Contains($"<Val type=\"int\">{user.id}</Val>", answer);
        Assert.Contains($"<string name=\"Url\">{Settings.BaseUrl}/asset/?userId={user.id}&t={Convert.ToHexStringLower(MD5.HashData(image))}</string>", answer);
    }

    [Fact]
    public async Task GameStartCallsAnswerAndTheHashListsGoToTheServersApiKey()
    {
        var server = GameServer();
        Assert.Equal("PlayerChoice", (await Json(await server.GetAsync("/v1.1/game-start-info?universeId=1"))).GetProperty("gameAvatarType").GetString());
        Assert.False((await Json(await server.PostAsync("/game/load-place-info", null))).GetProperty("firstPerson").GetBoolean());
        Assert.True((await Json(await server.PostAsync("/game/validate-machine", null))).GetProperty("success").GetBoolean());
        foreach (var path in new[] { "/GetAllowedSecurityKeys", "/api.GetAllowedSecurityKeys" })
            Assert.Equal(3, (await Json(await server.GetAsync(path))).GetProperty("jsonFormat").GetArrayLength());

        var key = Uri.EscapeDataString(Settings.SecurityRCCApiKey);
        Assert.Contains("version-b15e5d9f98bf4dbd", (await Json(await server.GetAsync($"/GetAllowedMD5Hashes?apiKey={key}")))
            .GetProperty("data").EnumerateArray().Select(v => v.GetString()));
        Assert.Equal("76464ec709b44c7f", (await Json(await server.GetAsync($"/GetAllowedSecurityVersions?apiKey={key}")))
            .GetProperty("data")[0].GetProperty("minimumHash").GetString());
    }

    [Fact]
    public async Task TheHashListsRefuseAWrongOrMissingApiKey()
    {
        var server = GameServer();
        foreach (var query in new[] { "?apiKey=guess", "" })
        {
            Assert.Equal(HttpStatusCode.NotFound, (await server.GetAsync("/GetAllowedMD5Hashes" + query)).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await server.GetAsync("/GetAllowedSecurityVersions" + query)).StatusCode);
        }
    }

    [Fact]
    public async Task ADataStoreValueIsStoredPerPlaceScopeAndKeyAndAnsweredBack()
    {
        var server = GameServer();
        var scope = "scope" + Guid.NewGuid().ToString("N");
        // as the site takes them: "type" names the key, "key" carries the JSON value
        async Task<JsonElement> Get(long placeId, string key)
            => (await Json(await server.PostAsync($"/persistence/getV2?placeId={placeId}&type={key}&scope={scope}", null))).GetProperty("data");
        async Task Set(string value)
            => Assert.True((await Json(await server.PostAsync($"/persistence/set?placeId=7&type=Coins&scope={scope}&key={Uri.EscapeDataString(value)}&target=user_1", null)))
                .GetProperty("Success").GetBoolean());

        await Set("{\"coins\": 5}");
        await Set("{\"coins\": 9}");
        var data = await Get(7, "Coins");
        Assert.Equal(1, data.GetProperty("EntryCount").GetInt32());
        var entry = JsonDocument.Parse(data.GetProperty("Entries")[0].GetString()).RootElement;
        Assert.Equal(("Coins", scope, "{\"coins\": 9}"), (entry.GetProperty("Key").GetString(), entry.GetProperty("Scope").GetString(), entry.GetProperty("Value").GetString()));
        Assert.Equal(0, (await Get(8, "Coins")).GetProperty("EntryCount").GetInt32());
        Assert.Equal(0, (await Get(7, "Gems")).GetProperty("EntryCount").GetInt32());

        Assert.Equal($"{Settings.PlayerServicesEndpoint}/Persistence/GetBlob.ashx?type=blobtest&BlobTest=12",
            await server.GetStringAsync("/Persistence/GetBlobUrl.ashx?placeid=7&userid=12"));
    }

    [Fact]
    public async Task PresenceCallsShowWhereAPlayerIsOnTheProfileAndTheFriendsPageShowsThemOnline()
    {
        var viewer = await site.NewUser();
        var player = await site.NewUser();
        await MakeFriends(viewer, player);
        var place = NewAsset(viewer.id, 9, "place of " + viewer.name);
        var server = GameServer();
        var client = site.GameClient();
        var page = site.Browser(viewer.cookie);
        async Task<string> Profile() => await page.GetStringAsync($"/users/{player.id}/profile");
        var playing = $"<p id=\"playing\">Playing <a href=\"/games/{place}/\">place of {viewer.name}</a></p>";

        (await server.PostAsync($"/presence/register-game-presence?visitorId={player.id}&placeId={place}&gameId={Guid.NewGuid()}&locationType=Server", null)).EnsureSuccessStatusCode();
        var profile = await Profile();
        Assert.Contains(playing, profile);
        Assert.Contains("<p id=\"online-status\" class=\"icon_online\">Online</p>", profile);
        (await server.PostAsync($"/presence/register-absence?visitorId={player.id}", null)).EnsureSuccessStatusCode();
        Assert.DoesNotContain("id=\"playing\"", await Profile());

        (await client.GetAsync($"/Game/ClientPresence.ashx?action=connect&placeId={place}&userId={player.id}")).EnsureSuccessStatusCode();
        Assert.Contains(playing, await Profile());
        (await client.GetAsync($"/Game/ClientPresence.ashx?action=disconnect&placeId={place}&userId={player.id}")).EnsureSuccessStatusCode();
        Assert.DoesNotContain("id=\"playing\"", await Profile());
        Assert.Equal("true", await (await client.PostAsync("/client-status/set", null)).Content.ReadAsStringAsync());

        Assert.Equal(HttpStatusCode.OK, (await page.GetAsync($"/users/{viewer.id}/friends")).StatusCode);
        var friend = Assert.Single((await Json(await page.GetAsync($"/users/friends/list-json?userId={viewer.id}&friendsType=AllFriends&currentPage=0&pageSize=50&imgHeight=100&imgWidth=100")))
            .GetProperty("data").EnumerateArray());
        Assert.Equal((player.id, true), (friend.GetProperty("userId").GetInt64(), friend.GetProperty("isOnline").GetBoolean()));
    }

    [Fact]
    public async Task SocialCallsAnswerFromTheFriendsThatExistAndChatCallsFilter()
    {
        var user = await site.NewUser();
        var friend = await site.NewUser();
        var stranger = await site.NewUser();
        await MakeFriends(user, friend);
        var server = GameServer();
        async Task<string> Social(string query) => await server.GetStringAsync("/Game/LuaWebService/HandleSocialRequest.ashx?" + query);

        Assert.Equal("true", await Social($"method=IsFriendsWith&playerId={friend.id}&userId={user.id}"));
        Assert.Equal("false", await Social($"method=IsFriendsWith&playerId={stranger.id}&userId={user.id}"));
        Assert.Equal("1", await Social($"method=GetFriendCount&playerId={user.id}"));
        Assert.Equal("0", await Social($"method=GetFriendCount&playerId={stranger.id}"));
        Assert.False(JsonDocument.Parse(await Social($"method=IsInGroup&playerId={user.id}&userId={user.id}&groupId=1")).RootElement
            .GetProperty("data").GetProperty("isInGroup").GetBoolean());
        Assert.Equal("{\"success\":true,\"data\":{}}", await Social($"method=GetGroupRank&playerId={user.id}&groupId=1"));

        var said = new StringContent("well damn, hello");
        Assert.Equal("well #, hello", (await Json(await server.PostAsync("/moderation/filtertext", said))).GetProperty("data").GetProperty("result").GetString());
        var filtered = (await Json(await server.PostAsync("/moderation/v2/filtertext", new StringContent("shit happens")))).GetProperty("data");
        Assert.Equal(("# happens", "# happens"), (filtered.GetProperty("ageUnder13").GetString(), filtered.GetProperty("age13OrOver").GetString()));
        Assert.Equal("True", await server.GetStringAsync("/Game/ChatFilter.ashx"));
        Assert.Equal("whitelist", (await Json(await server.GetAsync($"/game/players/{user.id}"))).GetProperty("chatFilter").GetString());
    }

    [Fact]
    public async Task TheRestOfTheGamesCallsAnswerAsWritten()
    {
        var user = await site.NewUser();
        var server = GameServer();
        var item = NewAsset(user.id, 8, "item of " + user.name);

        var followings = (await Json(await server.PostAsJsonAsync("/user/multi-following-exists", new { userId = user.id, targetUserIds = new[] { 2, 3 } })))
            .GetProperty("followings").EnumerateArray().Select(f => (f.GetProperty("userId").GetInt64(), f.GetProperty("isFollowing").GetBoolean()));
        Assert.Equal([(2L, false), (3L, false)], followings);
        Assert.Equal(0, (await Json(await server.GetAsync($"/gametransactions/getpendingtransactions?PlaceId=1&PlayerId={user.id}"))).GetProperty("purchaseNotificationCollection").GetArrayLength());
        Assert.Equal(1, (await Json(await server.GetAsync($"/userblock/getblockedusers?userId={user.id}&page=1"))).GetProperty("status").GetInt32());
        Assert.Equal("", await server.GetStringAsync("/latency-measurements/get-servers-to-ping"));
        Assert.Equal("true", await server.GetStringAsync($"/ownership/hasasset?userId={user.id}&assetId={item}"));
        Assert.Equal("false", await server.GetStringAsync($"/ownership/hasasset?userId={user.id + 100000}&assetId={item}"));
        var product = await Json(await server.GetAsync($"/marketplace/productinfo?assetId={item}"));
        Assert.Equal(("item of " + user.name, user.id), (product.GetProperty("name").GetString(), product.GetProperty("creatorTargetId").GetInt64()));
        Assert.Equal("{\"success\":true,\"canManage\":false}", await server.GetStringAsync($"/users/{user.id}/canmanage/1"));

        foreach (var post in new[] { "/game/report-stats", "/v1.1/Counters/Increment", "/v1.0/SequenceStatistics/AddToSequence", "/v1.0/SequenceStatistics/BatchAddToSequencesV2",
                     "/v1.0/MultiIncrement", "/pe", "/v1/CreateOrUpdate", "/v2/CreateOrUpdate", "/v1.0/Refresh", "/v2.0/Refresh" })
            Assert.Equal((post, HttpStatusCode.OK), (post, (await server.PostAsync(post, new StringContent("{}"))).StatusCode));
        foreach (var get in new[] { "/pe", "/notifications/negotiate", "/notifications/signalr/negotiate" })
            Assert.Equal((get, HttpStatusCode.OK), (get, (await server.GetAsync(get)).StatusCode));

        // a crash dump the grid uploads is kept under Settings.GridDumpsPath
        var dump = $"grid-{Guid.NewGuid():N}.dmp";
        var bytes = new ByteArrayContent([1, 2, 3, 4]);
        bytes.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        (await server.PostAsync($"/Error/Grid.ashx?filename={dump}", bytes)).EnsureSuccessStatusCode();
        Assert.Equal([1, 2, 3, 4], File.ReadAllBytes(Path.Combine(Settings.GridDumpsPath, dump)));
        File.Delete(Path.Combine(Settings.GridDumpsPath, dump));

        // the client's account calls: its log-in cookie, its session's auth ticket
        var client = site.GameClient();
        client.DefaultRequestHeaders.Add("Cookie", $".ROBLOSECURITY={user.cookie}");
        Assert.Equal(user.name, (await Json(await client.GetAsync("/users/account-info"))).GetProperty("name").GetString());
        Assert.Equal((HttpStatusCode)422, (await site.GameClient().GetAsync("/users/account-info")).StatusCode);
        WebTrunk.Scalar<object>("UPDATE users SET robux = 25 WHERE id = @u", ("u", user.id));
        var ticketed = site.GameClient();
        ticketed.DefaultRequestHeaders.Add("RBXAuthenticationNegotiation", WebTrunk.Scalar<string>("SELECT authticket FROM sessions WHERE id = @u", ("u", user.id)));
        var balance = await Json(await ticketed.GetAsync("/currency/balance"));
        Assert.Equal((25L, user.id), (balance.GetProperty("robux").GetInt64(), balance.GetProperty("userId").GetInt64()));
        var unknown = site.GameClient();
        unknown.DefaultRequestHeaders.Add("RBXAuthenticationNegotiation", "no such ticket");
        Assert.Equal(HttpStatusCode.BadRequest, (await unknown.GetAsync("/currency/balance")).StatusCode);
    }
}

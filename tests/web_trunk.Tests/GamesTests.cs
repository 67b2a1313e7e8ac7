using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Tests;

[Collection("web_trunk")]
public class GamesTests(WebTrunk site)
{
    const string PlaceFile = "<roblox version=\"4\"></roblox>";

    // a place uploaded by the user through /uploadplace, as the new-place page posts it; its asset id
    async Task<long> UploadPlace(string cookie, string name, string description = "a place")
    {
        var form = new MultipartFormDataContent
        {
            { new StringContent(PlaceFile), "file", "place.rbxlx" },
            { new StringContent(name), "name" },
            { new StringContent(description), "description" }
        };
        var response = await site.Browser(cookie).PostAsync("/uploadplace", form);
        response.EnsureSuccessStatusCode();
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("assetId").GetInt64();
    }

    // the game client of the user: their cookie and, when given, their game auth ticket
    HttpClient Client(string cookie = null, string ticket = null)
    {
        var client = site.GameClient();
        if (cookie != null) client.DefaultRequestHeaders.Add("Cookie", $".ROBLOSECURITY={cookie}");
        if (ticket != null) client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", ticket);
        return client;
    }

    static async Task<JsonElement> Json(HttpResponseMessage response)
        => JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    static async Task<JsonElement> Launch(HttpClient client, long placeId)
        => await Json(await client.GetAsync($"/game/PlaceLauncher.ashx?request=RequestGame&placeId={placeId}"));

    // the path and query of a URL the site answered with its configured base URL
    static string Local(string url) => new Uri(url).PathAndQuery;

    // where a response redirects to, as a path and query
    static string Where(HttpResponseMessage response)
        => response.Headers.Location is { IsAbsoluteUri: true } location ? location.PathAndQuery : response.Headers.Location?.OriginalString;

    // whether the process is gone, within a few seconds
    static bool Ended(int processId)
    {
        for (var i = 0; i < 50; i++, Thread.Sleep(100))
        {
            try { if (System.Diagnostics.Process.GetProcessById(processId).HasExited) return true; }
            catch (ArgumentException) { return true; }
        }
        return false;
    }

    [Fact]
    public async Task TheGamesPageListsPlacesAndAPlacesPageShowsItsNameCreatorDescriptionAndPlayers()
    {
        var (id, name, cookie) = await site.NewUser();
        var placeId = await UploadPlace(cookie, "Castle " + name, "a castle on a hill");

        var games = await site.Browser(cookie).GetStringAsync("/games");
        Assert.Contains($"<a href=\"/games/{placeId}/\">Castle {name}</a>", games);
        Assert.Contains($"<a href=\"/users/{id}/profile\">{name}</a>", games);

        // the game server reports a player in the place
        await site.GameClient().GetAsync($"/Game/ClientPresence.ashx?action=connect&placeId={placeId}&userId={id}");
        try
        {
            var page = await site.Browser(cookie).GetStringAsync($"/games/{placeId}/castle");
            Assert.Contains($"<h1 id=\"place-name\">Castle {name}</h1>", page);
            Assert.Contains($"<a id=\"creator\" href=\"/users/{id}/profile\">{name}</a>", page);
            Assert.Contains("<p id=\"description\">a castle on a hill</p>", page);
            Assert.Contains("<span id=\"player-count\">1</span>", page);
        }
        finally
        {
            await site.GameClient().GetAsync($"/Game/ClientPresence.ashx?action=disconnect&placeId={placeId}&userId={id}");
        }
        Assert.Contains("<span id=\"player-count\">0</span>", await site.Browser(cookie).GetStringAsync($"/games/{placeId}/"));
    }

    [Fact]
    public async Task APlacesPageSendsUnknownPlaceholderAndUnapprovedPlacesElsewhere()
    {
        var (_, name, cookie) = await site.NewUser();
        var browser = site.Browser(cookie);

        var unknown = await browser.GetAsync("/games/999999999/");
        Assert.Equal("/request-error?code=404", Where(unknown));

        var placeholder = await browser.GetAsync("/games/29/");
        Assert.Equal("/game/senkoengine30", Where(placeholder));

        var placeId = await UploadPlace(cookie, "Draft " + name);
        WebTrunk.Scalar<object>("UPDATE assets SET placeversion = 0 WHERE id = @id", ("id", placeId));
        var unapproved = await browser.GetAsync($"/games/{placeId}/");
        Assert.Equal($"/messages/notapproved?placeid={placeId}", Where(unapproved));
    }

    [Fact]
    public async Task MakingAPlaceStoresItsFileUnderTheUserAndListsItOnTheirDevelopPage()
    {
        var (id, name, cookie) = await site.NewUser();
        var browser = site.Browser(cookie);
        foreach (var page in new[] { "/newplace", "/upload", "/build/upload", "/games/uploadtest" })
            Assert.Contains("action=\"/uploadplace\"", await browser.GetStringAsync(page));

        var placeId = await UploadPlace(cookie, "Farm " + name, "cows and corn");

        Assert.Equal(9, WebTrunk.Scalar<int>("SELECT type FROM assets WHERE id = @id AND owneruserid = @user AND name = @name AND description = 'cows and corn'",
            ("id", placeId), ("user", id), ("name", "Farm " + name)));
        Assert.Equal(PlaceFile, File.ReadAllText(Path.Combine(web_trunk.Web.Settings.DataHostPath, "places", "data", $"{placeId}.rbxlx")));
        Assert.Contains($"<a href=\"/games/{placeId}/\">Farm {name}</a>: cows and corn", await browser.GetStringAsync("/develop"));
    }

    [Fact]
    public async Task OnlyALoggedInUserCanUploadAPlace()
    {
        var name = "Nobody's " + Guid.NewGuid();
        var form = new MultipartFormDataContent { { new StringContent(PlaceFile), "file", "place.rbxlx" }, { new StringContent(name), "name" } };

        var client = await site.GameClient().PostAsync("/uploadplace", form);
        Assert.Equal("{\"success\":false}", await client.Content.ReadAsStringAsync());
        var browser = await site.Browser().PostAsync("/uploadplace", form);
        Assert.Equal(HttpStatusCode.MovedPermanently, browser.StatusCode);

        Assert.Equal(0L, WebTrunk.Scalar<long>("SELECT count(*) FROM assets WHERE name = @name", ("name", name)));
    }

    [Fact]
    public async Task JoiningStartsAGameServerForThePlaceAndAnswersAJoinScriptSignedWithTheSitesKey()
    {
        var (id, name, cookie) = await site.NewUser();
        var placeId = await UploadPlace(cookie, "Arena " + name);
        var ticket = await site.Browser(cookie).GetStringAsync("/game-auth/getauthticket");
        var client = Client(cookie, ticket);
        try
        {
            var launch = await Launch(client, placeId);
            Assert.Equal(2, launch.GetProperty("status").GetInt32());
            Assert.Equal(ticket, launch.GetProperty("authenticationTicket").GetString());
            var jobId = GameFramework.CurrentPlaceIdsInUse[placeId];
            Assert.False(GameFramework.CurrentRCCInstancesInUse[jobId].HasExited);

            var script = await client.GetStringAsync(Local(launch.GetProperty("joinScriptUrl").GetString()));
            var parts = script.Split('%', 3);
            Assert.Equal("--rbxsig", parts[0]);
            using var publicKey = RSA.Create();
            publicKey.ImportFromPem(File.ReadAllText(Path.Combine(WebTrunk.Folder, "Keys", "PublicKey.pem")));
            Assert.True(publicKey.VerifyData(Encoding.ASCII.GetBytes(parts[2]), Convert.FromBase64String(parts[1]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            var join = JsonDocument.Parse(parts[2]).RootElement;
            Assert.Equal(id, join.GetProperty("UserId").GetInt64());
            Assert.Equal(name, join.GetProperty("UserName").GetString());
            Assert.Equal(placeId, join.GetProperty("PlaceId").GetInt64());
            Assert.Equal(GameFramework.CurrentGameServerPorts[jobId], join.GetProperty("ServerPort").GetInt32());

            Assert.Equal(id.ToString(), await client.GetStringAsync("/game/GetCurrentUser.ashx"));
            Assert.Equal("true", await client.GetStringAsync($"/game/validate-place-join?originPlaceId={placeId}&destinationPlaceId={placeId}"));
            Assert.Equal("", await client.GetStringAsync($"/Game/GetClientJoinArgs?placeId={placeId}"));
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"/games/start?placeid={placeId}", null)).StatusCode);
        }
        finally
        {
            GameFramework.KillGameServer(placeId);
        }
    }

    [Fact]
    public async Task AJoinScriptForAUserWithAnAccentedNameIsSignedAsItIsSent()
    {
        var (id, cookie) = WebTrunk.UserWithSession("Zoé" + Guid.NewGuid().ToString("N")[..8]);
        var placeId = await UploadPlace(cookie, "Café " + id);
        var client = Client(cookie, await site.Browser(cookie).GetStringAsync("/game-auth/getauthticket"));
        try
        {
            var parts = (await client.GetStringAsync(Local((await Launch(client, placeId)).GetProperty("joinScriptUrl").GetString()))).Split('%', 3);
            using var publicKey = RSA.Create();
            publicKey.ImportFromPem(File.ReadAllText(Path.Combine(WebTrunk.Folder, "Keys", "PublicKey.pem")));
            Assert.True(publicKey.VerifyData(Encoding.UTF8.GetBytes(parts[2]), Convert.FromBase64String(parts[1]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }
        finally
        {
            GameFramework.KillGameServer(placeId);
        }
    }

    [Fact]
    public async Task PlayersJoiningANewPlaceAtOnceShareOneGameServer()
    {
        var (_, name, first) = await site.NewUser();
        var (_, _, second) = await site.NewUser();
        var placeId = await UploadPlace(first, "Square " + name);
        var clients = new List<HttpClient>();
        foreach (var cookie in new[] { first, second })
            clients.Add(Client(cookie, await site.Browser(cookie).GetStringAsync("/game-auth/getauthticket")));
        var servers = GameFramework.CurrentRCCInstancesInUse.Count;
        try
        {
            var launches = await Task.WhenAll(clients.Select(client => Launch(client, placeId)));
            Assert.All(launches, launch => Assert.Equal(2, launch.GetProperty("status").GetInt32()));
            Assert.Equal(servers + 1, GameFramework.CurrentRCCInstancesInUse.Count);
        }
        finally
        {
            GameFramework.KillGameServer(placeId);
        }
    }

    [Fact]
    public async Task APlaceRunsOneGameServerThatLaterPlayersJoinAndKillingItEndsItsProcessAndPlayers()
    {
        var (firstId, name, first) = await site.NewUser();
        var (_, _, second) = await site.NewUser();
        var placeId = await UploadPlace(first, "Lobby " + name);
        var otherPlaceId = await UploadPlace(first, "Mall " + name);
        async Task<JsonElement> JoinScript(string cookie, long place)
        {
            var client = Client(cookie, await site.Browser(cookie).GetStringAsync("/game-auth/getauthticket"));
            var script = await client.GetStringAsync(Local((await Launch(client, place)).GetProperty("joinScriptUrl").GetString()));
            return JsonDocument.Parse(script.Split('%', 3)[2]).RootElement;
        }
        try
        {
            var firstPort = (await JoinScript(first, placeId)).GetProperty("ServerPort").GetInt32();
            var process = GameFramework.CurrentRCCInstancesInUse[GameFramework.CurrentPlaceIdsInUse[placeId]];
            var processId = process.Id;
            Assert.Equal(firstPort, (await JoinScript(second, placeId)).GetProperty("ServerPort").GetInt32());
            Assert.Same(process, GameFramework.CurrentRCCInstancesInUse[GameFramework.CurrentPlaceIdsInUse[placeId]]);
            Assert.NotEqual(firstPort, (await JoinScript(first, otherPlaceId)).GetProperty("ServerPort").GetInt32());

            await site.GameClient().GetAsync($"/Game/ClientPresence.ashx?action=connect&placeId={placeId}&userId={firstId}");
            GameFramework.KillGameServer(placeId);

            Assert.True(Ended(processId));
            Assert.False(GameFramework.CurrentPlaceIdsInUse.ContainsKey(placeId));
            Assert.DoesNotContain(firstPort, GameFramework.CurrentGameServerPorts.Values);
            Assert.False(GameFramework.IsUserInAGame(firstId));
            Assert.True(GameFramework.CurrentPlaceIdsInUse.ContainsKey(otherPlaceId));
        }
        finally
        {
            GameFramework.KillGameServer(placeId);
            GameFramework.KillGameServer(otherPlaceId);
        }
    }

    [Fact]
    public async Task ThePlaceLauncherRefusesGuestsMissingOrForgedTicketsAndBannedUsers()
    {
        var (id, name, cookie) = await site.NewUser();
        var placeId = await UploadPlace(cookie, "Vault " + name);
        var ticket = await site.Browser(cookie).GetStringAsync("/game-auth/getauthticket");
        try
        {
            var guest = await Launch(Client(), placeId);
            Assert.Equal(7, guest.GetProperty("status").GetInt32());
            Assert.Equal(266, guest.GetProperty("errorDetail").GetInt32());

            Assert.Equal(4, (await Launch(Client(cookie), placeId)).GetProperty("status").GetInt32());
            Assert.Equal(4, (await Launch(Client(cookie, ticket[..^2] + "xx"), placeId)).GetProperty("status").GetInt32());

            WebTrunk.Scalar<object>("UPDATE users SET status = 2 WHERE id = @id", ("id", id));
            var banned = await Launch(Client(cookie, ticket), placeId);
            Assert.Equal(6, banned.GetProperty("status").GetInt32());
            Assert.Equal("You are banned", banned.GetProperty("message").GetString());

            Assert.False(GameFramework.CurrentPlaceIdsInUse.ContainsKey(placeId));
        }
        finally
        {
            GameFramework.KillGameServer(placeId);
        }
    }

    [Fact]
    public async Task AuthTicketsAndJoinScriptsAnswerOnlyForWhatTheSiteIssued()
    {
        var (id, _, cookie) = await site.NewUser();
        var (otherId, _, other) = await site.NewUser();

        var ticket = await site.Browser(cookie).GetStringAsync("/game-auth/getauthticket");
        Assert.Equal(ticket, await site.Browser(cookie).GetStringAsync("/game-auth/getauthticket"));
        var otherTicket = await site.Browser(other).GetStringAsync("/game-auth/getauthticket");
        Assert.NotEqual(ticket, otherTicket);
        Assert.Equal(otherId.ToString(), await Client(ticket: otherTicket).GetStringAsync("/game/GetCurrentUser.ashx"));
        Assert.Equal(id.ToString(), await Client(ticket: ticket).GetStringAsync("/game/GetCurrentUser.ashx"));

        Assert.Equal("", await Client(ticket: ticket[..^2] + "xx").GetStringAsync("/game/GetCurrentUser.ashx"));
        Assert.False((await site.Browser().GetAsync("/game-auth/getauthticket")).IsSuccessStatusCode);

        var join = await Client().GetAsync("/game/Join.ashx?joinTicket=" + Guid.NewGuid());
        Assert.Equal(HttpStatusCode.Forbidden, join.StatusCode);
    }

    [Fact]
    public async Task TheClientsStartUpCallsAnswer()
    {
        var client = Client();

        var device = await Json(await client.PostAsync("/device/initialize", null));
        Assert.Equal(0, device.GetProperty("browserTrackerId").GetInt32());
        Assert.Equal("version-a664b5716a754274", (await client.GetStringAsync("/install/setup.ashx")).Trim());
        Assert.Equal(web_trunk.Web.Settings.BaseUrl, await client.GetStringAsync("/install/GetInstallerCdns.ashx"));
        Assert.Equal("true", await client.GetStringAsync("/install/unsupported.aspx"));
        Assert.Equal("version-a664b5716a754274", await client.GetStringAsync("/GetCurrentClientVersionUpload?binaryType=WindowsPlayer"));
        var version = await Json(await client.GetAsync("/mobileapi/check-app-version?appVersion=AppAndroidV2.1"));
        Assert.Equal(1, version.GetProperty("data").GetProperty("upgradeAction").GetInt32());
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/usercheck/show-tos")).StatusCode);

        var flags = File.ReadAllText(Path.Combine(WebTrunk.Folder, "Templates", "ClientAppSettingsDefault.json"));
        Assert.Equal(flags, await client.GetStringAsync("/Setting/Get/ClientAppSettings"));
        Assert.Equal(flags, await client.GetStringAsync("/Setting/QuietGet/ClientAppSettings/"));
    }

    [Fact]
    public async Task ClientSettingsAnswerEachTypeFromItsFlagFile()
    {
        var client = Client();
        var version = "version-a664b5716a754274";
        var fastFlags = JsonDocument.Parse(File.ReadAllText(Path.Combine(WebTrunk.Folder, "Content", "Configuration", "FastFlags", version + ".json")))
            .RootElement.GetProperty("applicationSettings");
        Assert.Equal(JsonSerializer.Serialize(fastFlags), await client.GetStringAsync($"/Setting/Get/client?version={version}"));
        Assert.Equal(JsonSerializer.Serialize(fastFlags), await client.GetStringAsync($"/Setting/QuietGet/Studio64?version={version}"));

        Assert.Equal(File.ReadAllText(Path.Combine(WebTrunk.Folder, "Templates", "AndroidAppSettingsDefault.json")),
            await client.GetStringAsync("/Setting/QuietGet/AndroidAppSettings/"));
        Assert.Equal(File.ReadAllText(Path.Combine(WebTrunk.Folder, "Templates", "RCCServiceSettingsDefault.json")),
            await client.GetStringAsync("/Setting/QuietGet/RCCService/"));
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.GetAsync("/Setting/QuietGet/RCCService/?apiKey=guess")).StatusCode);
        Assert.Equal("", await client.GetStringAsync("/Setting/Get/NoSuchApp"));
    }

    [Fact]
    public async Task TheStudioWelcomeAndDevelopPagesOpenForALoggedInUserOnly()
    {
        var (_, name, cookie) = await site.NewUser();
        var placeId = await UploadPlace(cookie, "Studio " + name);

        Assert.Contains($"<span id=\"username\">{name}</span>", await site.Browser(cookie).GetStringAsync("/ide/welcome"));
        Assert.Contains($"<a href=\"/games/{placeId}/\">", await site.Browser(cookie).GetStringAsync("/develop"));

        foreach (var page in new[] { "/ide/welcome", "/develop" })
            Assert.Equal("/", Where(await site.Browser().GetAsync(page)));
    }
}

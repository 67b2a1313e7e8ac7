using System.Net;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using web_trunk.Web;

namespace web_trunk.Tests;

[Collection("web_trunk")]
public class AvatarTests : IClassFixture<RccStandIn>
{
    readonly WebTrunk site;

    public AvatarTests(WebTrunk site, RccStandIn rcc)
    {
        this.site = site;
        rcc.Serve(site);
    }

    // an item of that asset type owned by the user (as an item they made or were given); its id
    static long OwnedAsset(long userId, int type, int moderationStatus = 1)
        => WebTrunk.Scalar<long>("INSERT INTO assets (name, type, owneruserid, moderationstatus) VALUES ('item', @t, @u, @m) RETURNING id",
            ("t", type), ("u", userId), ("m", moderationStatus));

    // a new user who has opened the avatar page, as the page's buttons need
    async Task<(long id, HttpClient browser)> UserOnTheAvatarPage()
    {
        var (id, _, cookie) = await site.NewUser();
        var browser = site.Browser(cookie);
        (await browser.GetAsync("/avatar")).EnsureSuccessStatusCode();
        return (id, browser);
    }

    static Task<HttpResponseMessage> Equip(HttpClient browser, long assetId)
        => browser.PostAsync("/My/Character/Equip", new FormUrlEncodedContent(new Dictionary<string, string> { ["assetId"] = assetId.ToString() }));

    static Task<HttpResponseMessage> ChangeAvatar(HttpClient browser, object change)
        => browser.PostAsync("/my/character.aspx", new StringContent(JsonSerializer.Serialize(change), Encoding.UTF8, "application/json"));

    static long[] Worn(long userId) => WebTrunk.Scalar<long[]>("SELECT wearingassetids FROM avatars WHERE userid = @u", ("u", userId));

    // Character.aspx answers at once and makes its change in the background: wait for what it stores
    static T Eventually<T>(Func<T> read, Func<T, bool> done)
    {
        var value = read();
        for (var i = 0; i < 150 && !done(value); i++, Thread.Sleep(100))
            value = read();
        return value;
    }

    [Fact]
    public async Task TheAvatarPageShowsTheAvatarTypeBodyColoursAndWornItems()
    {
        var (id, _, cookie) = await site.NewUser();
        var hat = OwnedAsset(id, 8);
        var cap = OwnedAsset(id, 8);
        WebTrunk.Scalar<object>("INSERT INTO avatars (userid, wearingassetids, header, avatartype) VALUES (@u, @w, 24, 'R6')",
            ("u", id), ("w", new[] { hat }));
        var browser = site.Browser(cookie);

        Assert.Equal("/avatar", (await browser.GetAsync("/my/character")).Headers.Location?.OriginalString);
        Assert.Equal("/avatar", (await browser.GetAsync("/my/avatar")).Headers.Location?.OriginalString);
        var page = await browser.GetStringAsync("/avatar");

        Assert.Contains("<span id=\"avatar-type\">R6</span>", page);
        Assert.Contains("background:#F5CD30", page);
        Assert.Contains("<td class=\"color-number\">24</td>", page);
        Assert.Contains($"<li data-asset=\"{hat}\"><a href=\"/catalog/{hat}/\">{hat}</a>", page);
        Assert.Contains($"<button onclick=\"equip({hat})\">Take off</button>", page);
        Assert.Contains($"<button onclick=\"equip({cap})\">Wear</button>", page);
    }

    [Fact]
    public async Task VisitorsAreSentToLogInAndCannotChangeAnAvatar()
    {
        var visitor = site.Browser();

        Assert.Equal("/NewLogin", (await visitor.GetAsync("/avatar")).Headers.Location?.OriginalString);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Equip(visitor, 1)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await ChangeAvatar(visitor, new { playerAvatarType = "R6", bodyColors = new { } })).StatusCode);
    }

    [Fact]
    public async Task EquipPutsAnOwnedItemOnAndTakesItOff()
    {
        var (id, browser) = await UserOnTheAvatarPage();
        var hat = OwnedAsset(id, 8);

        Assert.Equal(HttpStatusCode.OK, (await Equip(browser, hat)).StatusCode);
        Assert.Equal(new[] { hat }, Worn(id));

        Assert.Equal(HttpStatusCode.OK, (await Equip(browser, hat)).StatusCode);
        Assert.Empty(Worn(id));
    }

    [Fact]
    public async Task AnAvatarWearsManyHatsButOneFaceAndOneGear()
    {
        var (id, browser) = await UserOnTheAvatarPage();
        var (face, hat, otherFace, gear, otherHat, otherGear) =
            (OwnedAsset(id, 18), OwnedAsset(id, 8), OwnedAsset(id, 18), OwnedAsset(id, 19), OwnedAsset(id, 8), OwnedAsset(id, 19));

        foreach (var item in new[] { face, hat, otherFace, gear, otherHat })
            (await Equip(browser, item)).EnsureSuccessStatusCode();
        Assert.Equal(new[] { hat, otherFace, gear, otherHat }, Worn(id).Order());

        (await Equip(browser, otherGear)).EnsureSuccessStatusCode();
        Assert.Equal(new[] { hat, otherFace, otherHat, otherGear }, Worn(id).Order());
    }

    [Fact]
    public async Task TheAvatarTypeChangesAndStaysChanged()
    {
        var (id, browser) = await UserOnTheAvatarPage();

        var answer = await ChangeAvatar(browser, new { playerAvatarType = "R6", bodyColors = new { } });
        Assert.Contains("\"avatarType\":\"R6\"", await answer.Content.ReadAsStringAsync());
        Eventually(() => WebTrunk.Scalar<string>("SELECT avatartype FROM avatars WHERE userid = @u", ("u", id)), type => type == "R6");

        Assert.Contains("<span id=\"avatar-type\">R6</span>", await browser.GetStringAsync("/avatar"));
    }

    [Fact]
    public async Task BodyColoursSetOnTheAvatarAreWhatBodyColorsAshxAnswers()
    {
        var (id, browser) = await UserOnTheAvatarPage();

        (await ChangeAvatar(browser, new { playerAvatarType = "R15", bodyColors = new { headColor3 = 24, torsoColor3 = 23, leftLegColor3 = 26 } }))
            .EnsureSuccessStatusCode();
        Eventually(() => WebTrunk.Scalar<int>("SELECT leftleg FROM avatars WHERE userid = @u", ("u", id)), color => color == 26);

        var answer = await site.GameClient().GetAsync($"/Asset/BodyColors.ashx?userId={id}");
        Assert.Equal("text/xml", answer.Content.Headers.ContentType?.MediaType);
        var colors = XDocument.Parse(await answer.Content.ReadAsStringAsync()).Descendants("int")
            .ToDictionary(e => (string)e.Attribute("name"), e => (int)e);
        Assert.Equal(new Dictionary<string, int>
        {
            ["HeadColor"] = 24, ["LeftArmColor"] = 1, ["LeftLegColor"] = 26, ["RightArmColor"] = 1, ["RightLegColor"] = 1, ["TorsoColor"] = 23
        }, colors);
    }

    [Fact]
    public async Task AChangedAvatarIsRenderedThroughRccIntoS3WhereItsThumbnailsLead()
    {
        var (id, browser) = await UserOnTheAvatarPage();

        (await ChangeAvatar(browser, new { playerAvatarType = "R15", bodyColors = new { headColor3 = 21 } })).EnsureSuccessStatusCode();
        var headshot = Eventually(() => WebTrunk.Scalar<object>("SELECT headshotimageurl FROM users WHERE id = @u", ("u", id)), url => url is string);
        Assert.Equal($"/avatar/{id}.png", headshot);

        var image = $"{Settings.AssetsBucketUrl}/avatar/{id}.png";
        Assert.Equal(image, (await site.GameClient().GetAsync($"/Thumbs/Avatar.ashx?x=150&y=150&userId={id}")).Headers.Location?.OriginalString);
        Assert.Equal(image, (await browser.GetAsync(headshot.ToString())).Headers.Location?.OriginalString);
        using var s3 = new HttpClient();
        var png = await s3.GetByteArrayAsync(image);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);

        var json = JsonDocument.Parse(await site.GameClient().GetStringAsync($"/avatar-thumbnail-3d/json?userId={id}")).RootElement;
        Assert.Equal($"/avatar/{id}.png", json.GetProperty("url").GetString());
        Assert.Equal("Completed", json.GetProperty("state").GetString());
    }

    [Fact]
    public async Task AnAvatarChangeClosesTheDatabaseConnectionsItsBackgroundWorkOpened()
    {
        var (id, browser) = await UserOnTheAvatarPage();
        static long Open() => WebTrunk.Scalar<long>("SELECT count(*) FROM pg_stat_activity WHERE datname = current_database()");
        var before = Open();

        (await ChangeAvatar(browser, new { playerAvatarType = "R15", bodyColors = new { torsoColor3 = 23 } })).EnsureSuccessStatusCode();
        Eventually(() => WebTrunk.Scalar<object>("SELECT headshotimageurl FROM users WHERE id = @u", ("u", id)), url => url is string);

        // the render's last step stored the headshot: its connections are closed at once, not when they are collected
        var open = Open();
        for (var i = 0; i < 10 && open > before; i++, Thread.Sleep(100))
            open = Open();
        Assert.True(open <= before, $"{open} connections open, {before} before the change");
    }

    [Fact]
    public async Task AssetThumbnailsAnswerTheSavedRenderAndItsModerationState()
    {
        var (id, _, _) = await site.NewUser();
        var (approved, reviewing) = (OwnedAsset(id, 8), OwnedAsset(id, 8, moderationStatus: 0));
        var render = Path.Combine(Settings.AssetsPath, "asset-thumbnails", $"{approved}.webp");
        Directory.CreateDirectory(Path.GetDirectoryName(render));
        var saved = Encoding.ASCII.GetBytes("RIFF-a-saved-render");
        File.WriteAllBytes(render, saved);
        var client = site.GameClient();
        try
        {
            Assert.Equal(saved, await client.GetByteArrayAsync($"/Thumbs/gameicon.ashx?placeId={approved}"));
        }
        finally
        {
            File.Delete(render);
        }

        Assert.Equal($"{Settings.BaseUrl}/asset/?id={approved}&width=100&height=60&aspect=false",
            (await client.GetAsync($"/thumbs/asset.ashx?assetid={approved}&x=100&y=60")).Headers.Location?.OriginalString);

        var completed = JsonDocument.Parse(await client.GetStringAsync($"/asset-thumbnail/json?assetId={approved}")).RootElement;
        Assert.Equal(("Completed", true), (completed.GetProperty("state").GetString(), completed.GetProperty("final").GetBoolean()));
        Assert.Equal($"{Settings.BaseUrl}/asset/?id={approved}&width=420&height=420&aspect=false", completed.GetProperty("finalLocationUrl").GetString());
        var inReview = JsonDocument.Parse(await client.GetStringAsync($"/asset-thumbnail/json?assetId={reviewing}")).RootElement;
        Assert.Equal(("Reviewing", false), (inReview.GetProperty("state").GetString(), inReview.GetProperty("final").GetBoolean()));
    }

    [Fact]
    public async Task ThumbnailsOfWhatHasNoImageAreNotFound()
    {
        var (id, _, _) = await site.NewUser();
        var unknown = WebTrunk.Scalar<long>("SELECT coalesce(max(id), 0) + 1000 FROM assets");
        var client = site.GameClient();

        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/Thumbs/Avatar.ashx?userId={id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/thumbs/asset.ashx?assetid={unknown}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/asset-thumbnail/json?assetId={unknown}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/asset-thumbnail/json")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/Thumbs/gameicon.ashx?placeId={unknown}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/Thumbs/gameicon.ashx")).StatusCode);
    }
}

using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using web_trunk.Web;

namespace web_trunk.Tests;

// A real listener on a free port of 65200-65299 that hands each request to the started program and its answer back:
// the asset address in the settings (Settings.AssetDeliveryUrl) while it lives, as asset/copy calls it over HTTP.
sealed class AssetSite : IDisposable
{
    readonly HttpListener listener;
    readonly HttpClient program;
    readonly string before = Settings.AssetDeliveryUrl;

    public AssetSite(WebTrunk site)
    {
        program = site.Browser();
        for (var port = 65200; port < 65300 && listener == null; port++)
        {
            var candidate = new HttpListener { Prefixes = { $"http://localhost:{port}/" } };
            try { candidate.Start(); }
            catch (HttpListenerException) { continue; }
            (listener, Settings.AssetDeliveryUrl) = (candidate, $"http://localhost:{port}");
        }
        if (listener == null)
            throw new InvalidOperationException("No port of 65200-65299 was free for the asset site");
        _ = Task.Run(Serve);
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            var context = await listener.GetContextAsync();
            var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url!.PathAndQuery);
            foreach (var name in new[] { "User-Agent", "Requester" })
                if (context.Request.Headers[name] is string value)
                    request.Headers.TryAddWithoutValidation(name, value);
            using var response = await program.SendAsync(request);
            context.Response.StatusCode = (int)response.StatusCode;
            context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
            await context.Response.OutputStream.WriteAsync(await response.Content.ReadAsByteArrayAsync());
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        Settings.AssetDeliveryUrl = before;
        listener.Close();
    }
}

// The catalog, items, robux, inventory and assets.
[Collection("web_trunk")]
public class CatalogTests(WebTrunk site)
{
    // an item for sale made by the seller; its id and name
    static (long id, string name) ItemForSale(long sellerId, long price, int type = 8)
    {
        var name = "item " + Guid.NewGuid().ToString("N")[..10];
        return (WebTrunk.Scalar<long>("INSERT INTO assets (name, type, owneruserid, isforsale, robuxprice) VALUES (@n, @t, @s, 1, @p) RETURNING id",
            ("n", name), ("t", type), ("s", sellerId), ("p", price)), name);
    }

    static void SetRobux(long userId, long robux)
        => WebTrunk.Scalar<object>("UPDATE users SET robux = @r WHERE id = @u", ("r", robux), ("u", userId));

    static long Robux(long userId) => WebTrunk.Scalar<long>("SELECT robux FROM users WHERE id = @u", ("u", userId));

    // the item page's buy button
    static Task<HttpResponseMessage> Buy(HttpClient browser, long itemId, long price, long sellerId)
        => browser.PostAsync($"/api/item.ashx?rqtype=purchase&productID={itemId}&expectedCurrency=1&expectedPrice={price}&expectedSellerID={sellerId}&userAssetID=", null);

    static MultipartFormDataContent Upload(string name, int type, long price, string fileName, string contentType, byte[] content)
    {
        var file = new ByteArrayContent(content);
        file.Headers.ContentType = new(contentType);
        return new MultipartFormDataContent
        {
            { file, "file", fileName }, { new StringContent(name), "name" }, { new StringContent(type.ToString()), "assettype" },
            { new StringContent(price.ToString()), "robuxprice" }, { new StringContent("true"), "isForSale" }
        };
    }

    static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;

    [Fact]
    public async Task TheCatalogListsTheItemsForSaleNewestFirstPageByPage()
    {
        var (sellerId, _, cookie) = await site.NewUser();
        // at least two pages of 24 items for sale
        WebTrunk.Scalar<object>(@"INSERT INTO assets (name, type, owneruserid, isforsale, robuxprice)
            SELECT 'catalog filler', 8, @s, 1, 1 FROM generate_series(1, 25 - (SELECT COUNT(*) FROM assets WHERE isforsale = 1))", ("s", sellerId));
        var (item, name) = ItemForSale(sellerId, 75);
        var browser = site.Browser(cookie);

        var first = await browser.GetStringAsync("/catalog");
        Assert.Equal(24, Regex.Matches(first, "<li class=\"item\"").Count);
        Assert.Contains($"<a href=\"/catalog/{item}\">{name}</a>", first);
        Assert.Contains("<a id=\"next-page\" href=\"/catalog?page=2\">", first);
        var second = await browser.GetStringAsync("/catalog?page=2");
        Assert.DoesNotContain($"data-asset-id=\"{item}\"", second);
        Assert.Contains("<a id=\"previous-page\" href=\"/catalog?page=1\">", second);

        var found = Assert.Single(Json(await browser.GetStringAsync($"/catalog/items?Keyword={Uri.EscapeDataString(name)}")).EnumerateArray());
        Assert.Equal((item, 75L), (found.GetProperty("id").GetInt64(), found.GetProperty("robuxprice").GetInt64()));
        // a part of the name, or no keyword at all, finds it too
        foreach (var search in new[] { $"?Keyword={Uri.EscapeDataString(name[5..])}", "" })
            Assert.Contains(item, Json(await browser.GetStringAsync("/catalog/items" + search)).EnumerateArray().Select(i => i.GetProperty("id").GetInt64()));
        Assert.True(Json(await browser.GetStringAsync("/catalog/search-options")).GetProperty("maxPrice").GetInt64() >= 75);
        Assert.Equal("cool", Json(await browser.GetStringAsync("/catalog/meta-data")).GetProperty("spotlight").GetProperty("name").GetString());
    }

    [Fact]
    public async Task AnItemPageShowsTheItemToBuyAndAnUnknownItemGivesTheNotFoundPage()
    {
        var (sellerId, sellerName, _) = await site.NewUser();
        var (item, name) = ItemForSale(sellerId, 40);
        WebTrunk.Scalar<object>("UPDATE assets SET upvotes = 5, downvotes = 2 WHERE id = @i", ("i", item));
        var (_, _, cookie) = await site.NewUser();
        var browser = site.Browser(cookie);

        var page = await browser.GetStringAsync($"/catalog/{item}/{Uri.EscapeDataString(name)}");
        Assert.Contains($"<h1 id=\"item-name\">{name}</h1>", page);
        Assert.Contains($"<a id=\"creator\" href=\"/users/{sellerId}/profile\">{sellerName}</a>", page);
        Assert.Contains("<span id=\"price\">40</span>", page);
        Assert.Contains("<span id=\"up-votes\">5</span>, down votes: <span id=\"down-votes\">2</span>", page);
        Assert.Contains("Not enough Robux", page);
        Assert.DoesNotContain("id=\"owned\"", page);

        Assert.Equal("/request-error?code=404", (await browser.GetAsync("/catalog/999999999999")).Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task BuyingMovesThePriceFromTheBuyerToTheSellerAndTheBuyerOwnsTheItem()
    {
        var (sellerId, _, _) = await site.NewUser();
        var (buyerId, _, cookie) = await site.NewUser();
        SetRobux(sellerId, 5);
        SetRobux(buyerId, 100);
        var (item, _) = ItemForSale(sellerId, 30);
        var browser = site.Browser(cookie);

        var bought = await Buy(browser, item, 30, sellerId);
        Assert.Equal(HttpStatusCode.OK, bought.StatusCode);
        Assert.Equal("{\"status\":0}", await bought.Content.ReadAsStringAsync());
        Assert.Equal((70L, 35L), (Robux(buyerId), Robux(sellerId)));
        Assert.Contains("<p id=\"owned\">You own this item.</p>", await browser.GetStringAsync($"/catalog/{item}"));
    }

    [Fact]
    public async Task BuyingTwiceOrWithoutEnoughRobuxIsRefusedAndMovesNoRobux()
    {
        var (sellerId, _, _) = await site.NewUser();
        var (buyerId, _, cookie) = await site.NewUser();
        SetRobux(buyerId, 40);
        var (hat, _) = ItemForSale(sellerId, 30);
        var (shirt, _) = ItemForSale(sellerId, 30, type: 11);
        var browser = site.Browser(cookie);
        (await Buy(browser, hat, 30, sellerId)).EnsureSuccessStatusCode();

        var again = await Buy(browser, hat, 30, sellerId);
        Assert.Equal(HttpStatusCode.Forbidden, again.StatusCode);
        Assert.Equal("{\"errorMsg\":\"You already own this asset.\"}", await again.Content.ReadAsStringAsync());

        Assert.Equal(HttpStatusCode.Forbidden, (await Buy(browser, shirt, 30, sellerId)).StatusCode);

        Assert.Equal((10L, 30L), (Robux(buyerId), Robux(sellerId)));
        Assert.Equal(1L, WebTrunk.Scalar<long>("SELECT COUNT(*) FROM assets WHERE owneruserid = @u", ("u", buyerId)));
    }

    [Fact]
    public async Task BuyersAtTheSameTimeAreEachAnsweredAndNoneSpendsMoreThanTheyHave()
    {
        var (sellerId, _, _) = await site.NewUser();
        // several buyers of one item at once: each is answered, none gets a server error
        var (item, _) = ItemForSale(sellerId, 10);
        var buyers = new List<(long id, string cookie)>();
        for (var i = 0; i < 4; i++)
        {
            var (id, _, cookie) = await site.NewUser();
            SetRobux(id, 10);
            buyers.Add((id, cookie));
        }
        var answers = await Task.WhenAll(buyers.Select(b => Buy(site.Browser(b.cookie), item, 10, sellerId)));
        Assert.All(answers, a => Assert.Contains(a.StatusCode, new[] { HttpStatusCode.OK, HttpStatusCode.Forbidden }));

        // one buyer with the Robux of one item buys several at once: one is bought, the balance stays at zero
        var (buyerId, _, buyerCookie) = await site.NewUser();
        SetRobux(buyerId, 10);
        var items = Enumerable.Range(0, 6).Select(_ => ItemForSale(sellerId, 10).id).ToList();
        await Task.WhenAll(items.Select(i => Buy(site.Browser(buyerCookie), i, 10, sellerId)));
        Assert.Equal((0L, 1L), (Robux(buyerId), WebTrunk.Scalar<long>("SELECT COUNT(*) FROM assets WHERE owneruserid = @u", ("u", buyerId))));
    }

    [Fact]
    public async Task TheCurrencyApiTheClientsBalanceAndThePagesShowTheRobuxOfTheDatabase()
    {
        var (id, _, cookie) = await site.NewUser();
        SetRobux(id, 1234);
        var browser = site.Browser(cookie);

        Assert.Equal("{\"robux\":1234}", await browser.GetStringAsync("/api/v1/user/currency"));
        var client = site.GameClient();
        client.DefaultRequestHeaders.Add("RBXAuthenticationNegotiation",
            WebTrunk.Scalar<string>("SELECT authticket FROM sessions WHERE key = @k", ("k", cookie)));
        var balance = Json(await client.GetStringAsync("/currency/balance"));
        Assert.Equal((1234L, id), (balance.GetProperty("robux").GetInt64(), balance.GetProperty("userId").GetInt64()));
        Assert.Contains("<span id=\"robux\">1234</span>", await browser.GetStringAsync("/catalog"));
    }

    [Fact]
    public async Task TheRobuxCallsRefuseCallersWithoutASession()
    {
        Assert.Equal(HttpStatusCode.NotFound, (await site.Browser().GetAsync("/api/v1/user/currency")).StatusCode);
        var client = site.GameClient();
        client.DefaultRequestHeaders.Add("RBXAuthenticationNegotiation", Guid.NewGuid().ToString("N"));
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/currency/balance")).StatusCode);
    }

    [Fact]
    public async Task TheInventoryListsWhatAUserBoughtByAssetTypeAndHasAssetAnswersYesAndNo()
    {
        var (sellerId, _, _) = await site.NewUser();
        var (id, name, cookie) = await site.NewUser();
        SetRobux(id, 50);
        var (hat, _) = ItemForSale(sellerId, 20);
        var (notBought, _) = ItemForSale(sellerId, 20);
        var browser = site.Browser(cookie);
        (await Buy(browser, hat, 20, sellerId)).EnsureSuccessStatusCode();

        var list = $"/users/inventory/list-json?itemsPerPage=100&pageNumber=1&sortOrder=Desc&userId={id}&assetTypeId=";
        var hats = Assert.Single(Json(await browser.GetStringAsync(list + 8)).EnumerateArray());
        Assert.Equal((hat.ToString(), 8), (hats.GetProperty("name").GetString(), hats.GetProperty("assetTypeId").GetInt32()));
        Assert.Empty(Json(await browser.GetStringAsync(list + 11)).EnumerateArray());
        var page = await browser.GetStringAsync($"/users/{id}/inventory");
        Assert.Contains($"<h1>{name}'s inventory</h1>", page);
        Assert.Contains($"userId={id}", page);

        var client = site.GameClient();
        Assert.Equal("true", await client.GetStringAsync($"/ownership/hasasset?userId={id}&assetId={hat}"));
        Assert.Equal("false", await client.GetStringAsync($"/ownership/hasasset?userId={id}&assetId={notBought}"));
    }

    [Fact]
    public async Task AStaffUserUploadsAnAssetOfAListedTypeThatTheCatalogSellsAndAssetDelivers()
    {
        var (_, cookie) = WebTrunk.StaffUser();
        var browser = site.Browser(cookie);
        var hat = int.Parse(Json(await browser.GetStringAsync("/admin/asset/types")).EnumerateObject().Single(t => t.Value.GetString() == "Hat").Name);
        var name = "upload " + Guid.NewGuid().ToString("N")[..10];
        var content = Encoding.UTF8.GetBytes("<roblox>a hat</roblox>");

        var created = await browser.PostAsync("/admin/asset/create", Upload(name, hat, 25, "hat.rbxm", "application/octet-stream", content));
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);

        var item = Assert.Single(Json(await browser.GetStringAsync($"/catalog/items?Keyword={Uri.EscapeDataString(name)}")).EnumerateArray());
        Assert.Equal((8, 25L, 1), (item.GetProperty("type").GetInt32(), item.GetProperty("robuxprice").GetInt64(), item.GetProperty("isforsale").GetInt32()));
        Assert.Equal(content, await site.GameClient().GetByteArrayAsync($"/asset?id={item.GetProperty("id").GetInt64()}"));

        // the form's other fields are kept too
        var file = new ByteArrayContent(content) { Headers = { ContentType = new("application/octet-stream") } };
        var form = new MultipartFormDataContent { { file, "file", "hat.rbxm" } };
        foreach (var (field, value) in new[] { ("name", name + " limited"), ("assettype", hat.ToString()), ("robuxprice", "50"), ("description", "a hat of few"),
            ("isForSale", "false"), ("isLimited", "true"), ("isLimitedUnique", "true"), ("creatortype", "Group"), ("remaining", "7") })
            form.Add(new StringContent(value), field);
        Assert.Equal(HttpStatusCode.OK, (await browser.PostAsync("/admin/asset/create", form)).StatusCode);
        Assert.Equal("a hat of few 0 true true Group 7", WebTrunk.Scalar<string>(
            "SELECT description || ' ' || isforsale || ' ' || islimited || ' ' || islimitedunique || ' ' || creatortype || ' ' || remaining FROM assets WHERE name = @n", ("n", name + " limited")));
    }

    [Fact]
    public async Task AssetAnswersThePlaceholderForAnAssetWithoutAFile()
    {
        var (sellerId, _, _) = await site.NewUser();
        var (item, _) = ItemForSale(sellerId, 10);

        var response = await site.GameClient().GetAsync($"/asset?id={item}");
        Assert.Equal("image/png", response.Content.Headers.ContentType?.MediaType);
        Assert.Equal(Convert.FromBase64String(Assets.ErrorPng), await response.Content.ReadAsByteArrayAsync());

        // an asset version with neither a file nor a row is not found
        Assert.Equal(HttpStatusCode.NotFound, (await site.GameClient().GetAsync("/asset?assetversionid=987654321987")).StatusCode);
    }

    [Fact]
    public async Task ReRenderRendersTheAssetThroughRccIntoItsThumbnail()
    {
        var (sellerId, _, _) = await site.NewUser();
        var (item, _) = ItemForSale(sellerId, 10);
        var (_, cookie) = WebTrunk.StaffUser();
        var render = Path.Combine(Settings.AssetsPath, "asset-thumbnails", $"{item}.webp");
        using var rcc = new RccStandIn();
        rcc.Serve(site);

        var response = await site.Browser(cookie).PostAsync("/admin/asset/re-render",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["assetId"] = item.ToString() }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);

        // the render is saved after the answer: wait until the file holds the whole RIFF its header announces
        var image = Array.Empty<byte>();
        for (var wait = 0; wait < 100 && (image.Length < 12 || BitConverter.ToInt32(image, 4) + 8 != image.Length); wait++)
        {
            await Task.Delay(200);
            image = File.Exists(render) ? File.ReadAllBytes(render) : image;
        }
        File.Delete(render);
        Assert.Equal("RIFF WEBP", image.Length < 12 ? "no render" : $"{Encoding.ASCII.GetString(image, 0, 4)} {Encoding.ASCII.GetString(image, 8, 4)}");
    }

    [Fact]
    public async Task CopyTakesTheAssetsInfoAndFileFromTheAssetAddressInTheSettings()
    {
        var (sellerId, _, _) = await site.NewUser();
        var (item, name) = ItemForSale(sellerId, 15, type: 11);
        var content = Encoding.UTF8.GetBytes("a shirt's file");
        Directory.CreateDirectory(Path.Combine(Settings.AssetsPath, "assets"));
        File.WriteAllBytes(Path.Combine(Settings.AssetsPath, "assets", item.ToString()), content);
        var (_, cookie) = WebTrunk.StaffUser();

        var info = Json(await site.GameClient().GetStringAsync($"/marketplace/productinfo?assetId={item}"));
        Assert.Equal((name, 11, 15L, sellerId, true), (info.GetProperty("name").GetString(), info.GetProperty("assetTypeId").GetInt32(),
            info.GetProperty("robuxCost").GetInt64(), info.GetProperty("creatorTargetId").GetInt64(), info.GetProperty("isForSale").GetBoolean()));

        using var assetSite = new AssetSite(site);
        var response = await site.Browser(cookie).PostAsync("/admin/asset/copy",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["assetId"] = item.ToString() }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var copy = Json(await response.Content.ReadAsStringAsync()).GetProperty("assetId").GetInt64();
        Assert.NotEqual(item, copy);
        Assert.Equal($"{name} 11 {sellerId}", WebTrunk.Scalar<string>("SELECT name || ' ' || type || ' ' || owneruserid FROM assets WHERE id = @c", ("c", copy)));
        Assert.Equal(content, await site.GameClient().GetByteArrayAsync($"/asset?id={copy}"));
    }

    [Fact]
    public async Task OnlyStaffMayCreateCopyOrReRenderAssetsAndOnlyImagesAndAssetFilesAreTaken()
    {
        var (_, _, cookie) = await site.NewUser();
        var user = site.Browser(cookie);
        var assetIdForm = () => new FormUrlEncodedContent(new Dictionary<string, string> { ["assetId"] = "1" });
        Assert.Equal(HttpStatusCode.Unauthorized, (await user.PostAsync("/admin/asset/create", Upload("x", 8, 1, "hat.rbxm", "application/octet-stream", [1]))).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await user.PostAsync("/admin/asset/copy", assetIdForm())).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await user.PostAsync("/admin/asset/re-render", assetIdForm())).StatusCode);

        var (_, staffCookie) = WebTrunk.StaffUser();
        var name = "notes " + Guid.NewGuid().ToString("N")[..10];
        var refused = await site.Browser(staffCookie).PostAsync("/admin/asset/create", Upload(name, 8, 1, "notes.txt", "text/plain", [1]));
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Equal(0L, WebTrunk.Scalar<long>("SELECT COUNT(*) FROM assets WHERE name = @n", ("n", name)));
    }
}

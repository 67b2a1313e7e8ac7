using System.Net;

namespace web_trunk.Tests;

[Collection("web_trunk")]
public class FrameTests(WebTrunk site)
{
    [Fact]
    public async Task IndexShowsVisitorsThePageSendsSessionsHomeAndAnswersTheApiHost()
    {
        var page = await site.Browser().GetAsync("/");
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        Assert.Contains("/NewLogin", await page.Content.ReadAsStringAsync());

        var (_, _, cookie) = await site.NewUser();
        var home = await site.Browser(cookie).GetAsync("/");
        Assert.Equal("/home", home.Headers.Location?.OriginalString);

        var api = await site.Browser(host: "api.localhost").GetStringAsync("/");
        Assert.Equal("{\"success\":true,\"data\":\"OK\"}", api);
    }

    [Fact]
    public async Task TheErrorPageShowsWhatErrorModelSetsForTheCode()
    {
        var (_, cookie) = WebTrunk.UserWithSession();
        var browser = site.Browser(cookie);

        var forbidden = await browser.GetStringAsync("/request-error?code=403");
        Assert.Contains("You are forbidden to access /request-error", forbidden);
        Assert.Contains("/assets/error/not_found.jpg", forbidden);

        var notFound = await browser.GetStringAsync("/request-error?code=404");
        Assert.Contains("The content you are looking for cannot be found.", notFound);

        var unlisted = await browser.GetAsync("/request-error?code=418");
        Assert.Equal(HttpStatusCode.OK, unlisted.StatusCode);
        Assert.Contains("Error 418", await unlisted.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task VisitorsAreSentToTheIndexFromPagesNotOpenToThem()
    {
        var response = await site.Browser().GetAsync("/request-error?code=404");
        Assert.Equal("/", response.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task DoubledSlashesAreRedirectedToTheSingleSlashPath()
    {
        var response = await site.Browser().GetAsync("/catalog//items?x=1");
        Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
        Assert.Equal("http://localhost/catalog/items?x=1", response.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task ABrowsers404GoesToTheErrorPageAndAGameClientsDoesNot()
    {
        var (_, cookie) = WebTrunk.UserWithSession();
        var browser = await site.Browser(cookie).GetAsync("/no/such/page");
        Assert.Equal("/request-error?code=404", browser.Headers.Location?.OriginalString);

        var client = await site.GameClient().GetAsync("/no/such/page");
        Assert.Equal(HttpStatusCode.NotFound, client.StatusCode);
    }

    [Fact]
    public async Task StatusUpdatesPastTheLimitAnswer429()
    {
        var (_, cookie) = WebTrunk.UserWithSession();
        var browser = site.Browser(cookie);
        browser.DefaultRequestHeaders.Add("X-Forwarded-For", "198.51.100.7");
        HttpResponseMessage response = null;
        for (var i = 0; i < 11; i++)
            response = await browser.PostAsync("/home/updatestatus", new StringContent("{}"));
        Assert.Equal((HttpStatusCode)429, response.StatusCode);
        Assert.Equal("{\"code\":429,\"message\":\"Too Many Requests\"}", await response.Content.ReadAsStringAsync());

        // the path in other letters, from a game client without a session behind the proxy, which adds its address
        // after the one the client sent
        for (var i = 0; i < 11; i++)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/Home/UpdateStatus") { Content = new StringContent("{}") };
            request.Headers.Add("X-Forwarded-For", $"10.0.0.{i}, 198.51.100.9");
            response = await site.GameClient().SendAsync(request);
        }
        Assert.Equal((HttpStatusCode)429, response.StatusCode);
    }

    [Fact]
    public async Task AnExpiredSessionsCookieIsDeletedAndThePageAnswersAsForAVisitor()
    {
        var (_, cookie) = WebTrunk.UserWithSession();
        WebTrunk.Scalar<object>("UPDATE sessions SET expiration = now() - interval '1 minute' WHERE key = @k", ("k", cookie));

        var page = await site.Browser(cookie).GetAsync("/");

        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        Assert.Contains("/NewLogin", await page.Content.ReadAsStringAsync());
        Assert.Contains(page.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".ROBLOSECURITY=; expires=Thu, 01 Jan 1970"));
    }

    [Fact]
    public async Task ARequestWithALiveSessionStampsTheUserOnline()
    {
        var (id, cookie) = WebTrunk.UserWithSession();
        WebTrunk.Scalar<object>("UPDATE users SET lastonline = now() - interval '1 day' WHERE id = @id", ("id", id));
        await site.Browser(cookie).GetAsync("/");
        var stamped = WebTrunk.Scalar<DateTime>("SELECT lastonline FROM users WHERE id = @id", ("id", id));
        Assert.True(stamped > DateTime.Now.AddMinutes(-1));
    }
}

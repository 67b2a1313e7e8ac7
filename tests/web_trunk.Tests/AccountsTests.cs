using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Tests;

// Sign-up, log-in, log-out, home and settings.
[Collection("web_trunk")]
public class AccountsTests(WebTrunk site)
{
    static FormUrlEncodedContent Form(params (string, string)[] fields)
        => new(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));

    static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

    // The antiforgery cookie and form token of GET /NewLogin, as a browser holds them.
    async Task<(string cookie, string token)> LoginForm()
    {
        var page = await site.Browser().GetAsync("/NewLogin");
        var html = await page.Content.ReadAsStringAsync();
        var token = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        var cookie = page.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]).First(c => c.StartsWith(".AspNetCore.Antiforgery"));
        return (cookie, token);
    }

    // POST /NewLogin as the page's form sends it; sessionCookie is the .ROBLOSECURITY the browser still holds.
    async Task<HttpResponseMessage> LogIn(string name, string password, string sessionCookie = null, string ip = null)
    {
        var (antiforgery, token) = await LoginForm();
        var request = new HttpRequestMessage(HttpMethod.Post, "/NewLogin")
        {
            Content = Form(("__RequestVerificationToken", token), ("username", name), ("password", password), ("submitLogin", "Log In"), ("ReturnUrl", "/home"))
        };
        request.Headers.Add("Cookie", sessionCookie == null ? antiforgery : $"{antiforgery}; .ROBLOSECURITY={sessionCookie}");
        if (ip != null)
            request.Headers.Add("cf-connecting-ip", ip);
        return await site.Browser().SendAsync(request);
    }

    HttpClient MobileApp()
    {
        var client = site.Browser();
        client.DefaultRequestHeaders.Add("User-Agent", "ROBLOX Android App");
        return client;
    }

    [Fact]
    public async Task SignUpMakesTheUserWithAHashedPasswordUsesTheKeyAndLogsIn()
    {
        var name = "s" + Guid.NewGuid().ToString("N")[..9] + "3";
        var key = WebTrunk.InviteKey();

        var response = await site.SignUp(name, key, "hunter2hunter2");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var id = WebTrunk.Scalar<long>("SELECT id FROM users WHERE username = @n", ("n", name));
        Assert.Equal($"{{\"userId\":{id}}}", await response.Content.ReadAsStringAsync());
        var hash = WebTrunk.Scalar<string>("SELECT passwordhash FROM users WHERE id = @id", ("id", id));
        Assert.DoesNotContain("hunter2", hash);
        Assert.True(HashFramework.Verify(hash, "hunter2hunter2"));
        Assert.Equal(id, WebTrunk.Scalar<long>("SELECT usedby FROM invitekeys WHERE invitekeyuuid = @k AND used", ("k", key)));

        var me = await site.Browser(WebTrunk.SessionCookie(response)).GetStringAsync("/api/v1/users/authenticated");
        Assert.Equal($"{{\"id\":{id},\"name\":\"{name}\",\"displayName\":\"{name}\"}}", me);
    }

    [Fact]
    public async Task SignUpRefusesATakenNameOrOneWithoutADigitAndKeepsTheKeyUntilItIsUsed()
    {
        var (_, taken, _) = await site.NewUser();
        var key = WebTrunk.InviteKey();

        var takenAnswer = await site.SignUp(taken.ToUpperInvariant(), key);
        Assert.Equal(HttpStatusCode.InternalServerError, takenAnswer.StatusCode);
        Assert.Contains("Username is not valid", await takenAnswer.Content.ReadAsStringAsync());

        var noDigit = await site.SignUp("nodigitname", key);
        Assert.Contains("Username contains no numbers", await noDigit.Content.ReadAsStringAsync());

        // the refused tries left the key unused: it signs one user up, then no more
        var name = "k" + Guid.NewGuid().ToString("N")[..9] + "1";
        Assert.Equal(HttpStatusCode.OK, (await site.SignUp(name, key)).StatusCode);
        var reused = await site.SignUp("k" + Guid.NewGuid().ToString("N")[..9] + "2", key);
        Assert.Equal(HttpStatusCode.InternalServerError, reused.StatusCode);
        Assert.Contains("Invalid InviteKey", await reused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task NameChecksAnswerForAFreeAndATakenName()
    {
        var (_, taken, _) = await site.NewUser();
        var free = "f" + Guid.NewGuid().ToString("N")[..9] + "5";
        var browser = site.Browser();

        Assert.Equal(HttpStatusCode.OK, (await browser.GetAsync($"/api/v1/users/checkifinvalidusernameforsignup?username={free}")).StatusCode);
        var takenCheck = await browser.GetAsync($"/api/v1/users/checkifinvalidusernameforsignup?username={taken}");
        Assert.Equal(HttpStatusCode.InternalServerError, takenCheck.StatusCode);
        Assert.Contains("Username has already been taken", await takenCheck.Content.ReadAsStringAsync());

        var client = site.GameClient();
        Assert.Equal("{\"existing\":false}", await client.GetStringAsync($"/UserCheck/doesusernameexist?username={free}"));
        Assert.Equal("{\"existing\":true}", await client.GetStringAsync($"/UserCheck/doesusernameexist?username={taken}"));
    }

    [Fact]
    public async Task ValidateAnswersSuccessWithTheFormToken()
    {
        var (antiforgery, token) = await LoginForm();
        var request = new HttpRequestMessage(HttpMethod.Post, "/api/v1/users/validate")
        {
            Content = Form(("__RequestVerificationToken", token), ("response", "captcha"))
        };
        request.Headers.Add("Cookie", antiforgery);

        var response = await site.Browser().SendAsync(request);

        Assert.Equal("{\"success\":true}", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task NewLoginShowsItsFormAndOnlyTheRightPasswordSetsTheSessionCookie()
    {
        var (id, name, _) = await site.NewUser("rightpass1");

        var page = await site.Browser().GetStringAsync("/NewLogin");
        Assert.Contains("action=\"/NewLogin\"", page);
        Assert.Contains("name=\"password\"", page);

        var wrong = await LogIn(name, "wrongpass1");
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        Assert.Null(WebTrunk.SessionCookie(wrong));

        var right = await LogIn(name, "rightpass1");
        Assert.Contains("; httponly", right.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith(".ROBLOSECURITY=")));
        Assert.Equal($"{{\"user\":{{\"id\":{id},\"name\":\"{name}\",\"displayName\":\"{name}\"}},\"isBanned\":false}}", await right.Content.ReadAsStringAsync());
        var home = await site.Browser(WebTrunk.SessionCookie(right)).GetAsync("/home");
        Assert.Equal(HttpStatusCode.OK, home.StatusCode);
        Assert.Contains(name, await home.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task LoggingInWithADeadCookieStillInTheBrowserSetsALiveOne()
    {
        var (_, name, cookie) = await site.NewUser();
        await site.Browser(cookie).PostAsync("/authentication/logout", null);

        var response = await LogIn(name, "password123", sessionCookie: cookie);

        var fresh = WebTrunk.SessionCookie(response);
        Assert.NotEqual(cookie, fresh);
        Assert.Equal(HttpStatusCode.OK, (await site.Browser(fresh).GetAsync("/home")).StatusCode);
    }

    [Fact]
    public async Task MobileLoginAnswersTheUserAndALiveSessionCookie()
    {
        var (id, name, _) = await site.NewUser();

        var response = await MobileApp().PostAsync("/v2/login", Json($"{{\"username\":\"{name}\",\"password\":\"password123\"}}"));

        Assert.Equal($"{{\"userId\":{id},\"userName\":\"{name}\",\"membershipType\":0}}", await response.Content.ReadAsStringAsync());
        var me = await site.Browser(WebTrunk.SessionCookie(response)).GetStringAsync("/api/v1/users/authenticated");
        Assert.Contains($"\"id\":{id}", me);

        // the session cookie is kept from scripts, and over HTTPS from plain HTTP
        Assert.Contains("; httponly", response.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith(".ROBLOSECURITY=")));
        var secure = await site.CreateClient(new() { BaseAddress = new Uri("https://localhost"), HandleCookies = false })
            .PostAsync("/v2/login", Json($"{{\"username\":\"{name}\",\"password\":\"password123\"}}"));
        Assert.Contains("; secure", secure.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith(".ROBLOSECURITY=")));
    }

    [Fact]
    public async Task StudioAuthPointsAtNegotiateWhichAnswersTheSuggestion()
    {
        var (_, _, cookie) = await site.NewUser();
        var browser = site.Browser(cookie);

        Assert.Equal("http://localhost/Login/Negotiate.ashx", await browser.GetStringAsync("/login/RequestAuth.ashx"));
        Assert.Equal("abc", await browser.GetStringAsync("/Login/Negotiate.ashx?suggest=abc"));
    }

    [Fact]
    public async Task SignupRedirAndLoginLeadToTheLogInPage()
    {
        var ip = Guid.NewGuid().ToString();
        async Task<string> SignupRedir()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/account/signupredir");
            request.Headers.Add("cf-connecting-ip", ip);
            return (await site.Browser().SendAsync(request)).Headers.Location?.OriginalString;
        }

        // nobody has signed in from this address yet
        Assert.Equal("/NewLogin", await SignupRedir());

        var (_, name, _) = await site.NewUser();
        await LogIn(name, "password123", ip: ip);
        Assert.Equal("/login", await SignupRedir());
        Assert.Equal("/NewLogin", (await site.Browser().GetAsync("/login")).Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task LogOutEndsTheSessionSoTheCookieNoLongerOpensHome()
    {
        var (_, _, cookie) = await site.NewUser();
        var browser = site.Browser(cookie);
        Assert.Equal(HttpStatusCode.OK, (await browser.GetAsync("/home")).StatusCode);

        var logout = await browser.PostAsync("/authentication/logout", null);

        Assert.Equal(HttpStatusCode.OK, logout.StatusCode);
        Assert.Contains(logout.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".ROBLOSECURITY=;"));
        Assert.Equal(0L, WebTrunk.Scalar<long>("SELECT count(*) FROM sessions WHERE key = @k", ("k", cookie)));
        Assert.Equal("/NewLogin", (await browser.GetAsync("/home")).Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task HomeShowsNameRobuxMembershipAndFriendsAndSendsVisitorsToLogIn()
    {
        var (id, name, cookie) = await site.NewUser();
        var (friendId, friendName, _) = await site.NewUser();
        WebTrunk.Scalar<object>("UPDATE users SET robux = 1234, membership = 1 WHERE id = @id", ("id", id));
        WebTrunk.Scalar<object>("INSERT INTO user_friend (user_id, friends) VALUES (@id, ARRAY[@f])", ("id", id), ("f", friendId));

        var home = await site.Browser(cookie).GetStringAsync("/home");

        Assert.Contains($"Hello, {name}!", home);
        Assert.Contains("Robux: 1234", home);
        Assert.Contains("class=\"icon-bc\"", home);
        Assert.Contains("Friends: 1", home);
        Assert.Contains($"<a href=\"/users/{friendId}/profile\">{friendName}</a>", home);

        Assert.Equal("/NewLogin", (await site.Browser().GetAsync("/home")).Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task UpdateStatusStoresTheStatusAndTheFeedShowsItButRefusesSixtyCharacters()
    {
        var (id, name, cookie) = await site.NewUser();
        var browser = site.Browser(cookie);
        var status = "playing " + Guid.NewGuid().ToString("N")[..8];

        var tooLong = await browser.PostAsync("/home/updatestatus", Form(("status", new string('x', 60))));
        Assert.Equal("{\"success\":false}", await tooLong.Content.ReadAsStringAsync());

        var answer = await browser.PostAsync("/home/updatestatus", Form(("status", status)));
        Assert.Equal($"{{\"success\":true,\"filteredMessage\":\"{status}\"}}", await answer.Content.ReadAsStringAsync());
        Assert.Equal(1L, WebTrunk.Scalar<long>("SELECT count(*) FROM users_feeds WHERE senderid = @id", ("id", id)));
        Assert.Equal(status, WebTrunk.Scalar<string>("SELECT status FROM users_feeds WHERE senderid = @id", ("id", id)));

        var home = await browser.GetStringAsync("/home");
        Assert.Contains($"<a href=\"/users/{id}/profile\">{name}</a>: {status}", home);
    }

    [Fact]
    public async Task TheHomeFeedShowsTheOtherRecentStatusesTooNotOnlyTheNewest()
    {
        var (firstId, firstName, firstCookie) = await site.NewUser();
        var (secondId, secondName, secondCookie) = await site.NewUser();
        // posted from an address of their own, so that these posts don't count against the other tests' status limit
        foreach (var (cookie, status) in new[] { (firstCookie, "first post"), (secondCookie, "second post") })
        {
            var browser = site.Browser(cookie);
            browser.DefaultRequestHeaders.Add("X-Forwarded-For", "198.51.100.20");
            (await browser.PostAsync("/home/updatestatus", Form(("status", status)))).EnsureSuccessStatusCode();
        }

        var home = await site.Browser(firstCookie).GetStringAsync("/home");
        Assert.Contains($"<a href=\"/users/{secondId}/profile\">{secondName}</a>: second post", home);
        Assert.Contains($"<a href=\"/users/{firstId}/profile\">{firstName}</a>: first post", home);
    }

    [Fact]
    public async Task UpdateStatusFiltersTheSitesWordListInTheFeed()
    {
        var (id, name, cookie) = await site.NewUser();
        var browser = site.Browser(cookie);

        await browser.PostAsync("/home/updatestatus", Form(("status", "what the damn")));

        Assert.Contains($"<a href=\"/users/{id}/profile\">{name}</a>: what the &lt;&lt;&lt;&lt;n_,,|&gt;&gt;&gt;&gt;", await browser.GetStringAsync("/home"));
    }

    [Fact]
    public async Task AuthPageShowsAVisitorTheWayToLogIn()
    {
        var page = await site.Browser().GetAsync("/auth");
        Assert.Contains("<a href=\"/NewLogin?ReturnUrl=/auth\">Log in</a>", await page.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SettingsPageGroupsAndStudioSettingsAnswerTheUser()
    {
        var (_, name, cookie) = await site.NewUser();
        var browser = site.Browser(cookie);

        var page = await browser.GetStringAsync("/account/settings");
        Assert.Contains($"Logged in as {name}", page);
        Assert.Contains("action=\"/account/settings/description\"", page);

        var groups = await browser.GetStringAsync("/account/settings/settings-groups");
        Assert.StartsWith("[{\"name\":\"Account Information\"", groups);
        Assert.Contains("\"url\":\"/account/settings/password\"", groups);

        Assert.Equal("{\"platformType\":\"Pc\"}", await browser.GetStringAsync("/my/settings/json"));
    }

    [Fact]
    public async Task DescriptionIsReadAndUpdatedButHtmlIsRefused()
    {
        var (_, _, cookie) = await site.NewUser();
        var browser = site.Browser(cookie);
        Assert.Equal("Hello! I am a new member of estradiol!", await browser.GetStringAsync("/account/settings/description"));

        var saved = await browser.PostAsync("/account/settings/description", Form(("Description", "I build castles.")));
        Assert.Equal("{\"success\":true}", await saved.Content.ReadAsStringAsync());

        var html = await browser.PostAsync("/account/settings/description", Form(("Description", "<b>bold</b>")));
        Assert.Equal("{\"msg\":\"HTML is not allowed!\"}", await html.Content.ReadAsStringAsync());

        Assert.Equal("I build castles.", await browser.GetStringAsync("/account/settings/description"));
    }

    [Fact]
    public async Task PasswordChangeChecksTheOldPasswordAndTheNewOneLogsIn()
    {
        var (_, name, cookie) = await site.NewUser("oldpassword1");
        var browser = site.Browser(cookie);

        var wrongOld = await browser.PostAsync("/v2/user/passwords/change", Json("{\"currentPassword\":\"notmine123\",\"newPassword\":\"newpassword1\"}"));
        Assert.Equal("{\"err\":\"Bad Password\"}", await wrongOld.Content.ReadAsStringAsync());

        var changed = await browser.PostAsync("/v2/user/passwords/change", Json("{\"currentPassword\":\"oldpassword1\",\"newPassword\":\"newpassword1\"}"));
        Assert.Equal(HttpStatusCode.OK, changed.StatusCode);
        Assert.Equal("", await changed.Content.ReadAsStringAsync());

        Assert.NotNull(WebTrunk.SessionCookie(await LogIn(name, "newpassword1")));
    }

    [Fact]
    public async Task UserByIdAnswersAUserItsBanAndNotFoundForNobody()
    {
        var (id, name, cookie) = await site.NewUser();
        var (terminated, _, _) = await site.NewUser();
        WebTrunk.Scalar<object>("UPDATE users SET status = 3 WHERE id = @id", ("id", terminated));
        var browser = site.Browser(cookie);

        Assert.Equal($"{{\"userId\":{id},\"username\":\"{name}\",\"displayName\":\"{name}\",\"isBanned\":false}}", await browser.GetStringAsync($"/api/v1/users/{id}"));
        Assert.Contains("\"isBanned\":true", await browser.GetStringAsync($"/api/v1/users/{terminated}"));

        var nobody = WebTrunk.Scalar<long>("SELECT coalesce(max(id), 0) + 1000000 FROM users");
        Assert.Equal(HttpStatusCode.NotFound, (await site.GameClient().GetAsync($"/api/v1/users/{nobody}")).StatusCode);
    }

    [Fact]
    public async Task AuthenticatedUserAnswersTheSessionsUserAndUnauthorizedWithoutOne()
    {
        var (id, name, cookie) = await site.NewUser();

        Assert.Equal($"{{\"id\":{id},\"name\":\"{name}\",\"displayName\":\"{name}\"}}", await site.Browser(cookie).GetStringAsync("/api/v1/users/authenticated"));
        Assert.Equal(HttpStatusCode.Unauthorized, (await site.GameClient().GetAsync("/api/v1/users/authenticated")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await site.Browser("nosuchsession").GetAsync("/api/v1/users/authenticated")).StatusCode);
    }
}

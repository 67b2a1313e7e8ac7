using System.Net;
using System.Text.RegularExpressions;

namespace rbx2017.Tests;

[Collection("rbx2017")]
public class AccountTests(Rbx2017 site)
{
    static FormUrlEncodedContent Form(params (string, string)[] fields) =>
        new(fields.Select(f => KeyValuePair.Create(f.Item1, f.Item2)));

    [Fact]
    public async Task SignupMakesTheUserAndTheirCharacterAndATakenNameAnswersTheError()
    {
        var name = Rbx2017.NewName();
        var signup = Form(("username", name), ("password", "hunter22"), ("birthday", "2000-01-01"), ("gender", "1"), ("context", "Index"));
        Assert.True((await site.Browser().PostAsync("/api/v1/users/signup", signup)).IsSuccessStatusCode);

        var id = Rbx2017.Scalar<long>(@"SELECT userid FROM ""Users"" WHERE username = @n", ("n", name));
        Assert.Equal(699_999L, Rbx2017.Scalar<long>(@"SELECT coins FROM ""Users"" WHERE userid = @id", ("id", id)));
        Assert.Equal(23, Rbx2017.Scalar<int>(@"SELECT ""Torso"" FROM ""AvatarColours"" WHERE ""userId"" = @id", ("id", id)));
        Assert.Equal("{}", Rbx2017.Scalar<string>(@"SELECT ""customHead"" FROM ""Characters"" WHERE ""userId"" = @id", ("id", id)));

        var again = await site.Browser().PostAsync("/api/v1/users/signup", signup);
        Assert.Equal("{\"userId\":0,\"errorMessage\":\"Username already exists\",\"emailVerificationSent\":false}", await again.Content.ReadAsStringAsync());
    }

    [Theory]
    [InlineData(null, "{\"error\":null}")]
    [InlineData("taken", "{\"error\":\"exists\"}")]
    [InlineData("xxshitxx", "{\"error\":\"exists\"}")]
    public async Task TheUsernameCheckAnswersFreeTakenAndFilteredNames(string name, string answer)
    {
        name = name == "taken" ? Rbx2017.User().name : name ?? Rbx2017.NewName();
        Assert.Equal(answer, await site.Browser().GetStringAsync($"/api/v1/users/checkifinvalidusernameforsignup?username={name}"));
    }

    async Task<HttpResponseMessage> LogIn(string username, string password, bool withToken = true)
    {
        var page = await site.Browser().GetAsync("/newlogin");
        var token = Regex.Match(await page.Content.ReadAsStringAsync(), "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value;
        var post = new HttpRequestMessage(HttpMethod.Post, "/NewLogin")
        {
            Content = Form(("username", username), ("password", password), ("submitLogin", "Log In"), ("ReturnUrl", ""),
                ("__RequestVerificationToken", withToken ? token : ""))
        };
        post.Headers.Add("Cookie", page.Headers.GetValues("Set-Cookie").First().Split(';')[0]);
        return await site.Browser().SendAsync(post);
    }

    [Fact]
    public async Task LogInSetsTheCookieOfAStoredSessionThatTheSiteKnows()
    {
        var (id, name, _) = Rbx2017.User();
        var response = await LogIn(name, "hunter22");
        Assert.Equal("/Login/NormalMobileLogin.aspx", response.Headers.Location?.OriginalString);

        var cookie = response.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith(".HBCOOK=")).Split(';')[0][".HBCOOK=".Length..];
        Assert.Equal(id, Rbx2017.Scalar<long>(@"SELECT ""userId"" FROM ""Sessions"" WHERE cookie = @c", ("c", cookie)));
        Assert.Equal($"{{\"userId\":{id},\"name\":\"{name}\",\"displayName\":\"{name}\"}}",
            await site.Browser(cookie).GetStringAsync("/api/v1/users/authenticated"));
    }

    [Fact]
    public async Task LogInIsRefusedForAWrongPasswordANameHoldingThePasswordAndAMissingToken()
    {
        var (_, name, _) = Rbx2017.User();
        Assert.Equal("/", (await LogIn(name, "wrong-one")).Headers.Location?.OriginalString);
        Assert.Equal("/", (await LogIn("nobody" + name, "hunter22")).Headers.Location?.OriginalString);
        Assert.Equal(HttpStatusCode.BadRequest, (await LogIn(name, "hunter22", withToken: false)).StatusCode);

        var leet = "p455w0rd" + Rbx2017.NewName()[..6];
        Rbx2017.Scalar<object>(@"INSERT INTO ""Users"" (username, password) VALUES (@n, @p)", ("n", leet), ("p", BCrypt.Net.BCrypt.HashPassword("password")));
        Assert.Equal("/", (await LogIn(leet, "password")).Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task SignupRedirectAndUserLookupsAnswerForAUserAndForNobody()
    {
        var redirect = await site.Browser().GetAsync("/account/signupredir?returnUrl=%2Fhome");
        Assert.Equal("/newlogin?returnUrl=%2Fhome", redirect.Headers.Location?.OriginalString);
        Assert.Equal(HttpStatusCode.OK, (await site.Browser().GetAsync("/newlogin?returnUrl=%2Fhome")).StatusCode);

        var (id, name, _) = Rbx2017.User();
        Assert.Contains($"\"id\":{id},\"name\":\"{name}\"", await site.Browser().GetStringAsync($"/api/v1/users/{id}"));
        Assert.Equal(HttpStatusCode.NotFound, (await site.Browser().GetAsync("/api/v1/users/999999999")).StatusCode);
        Assert.Equal("{\"userId\":\"\",\"name\":\"\",\"displayName\":\"\"}", await site.Browser().GetStringAsync("/api/v1/users/authenticated"));
    }

    [Fact]
    public async Task CurrencyAnswersTheLoggedInUsersCoinsAndNothingToNobody()
    {
        var (_, _, cookie) = Rbx2017.User(coins: 1234);
        Assert.Equal("{\"robux\":1234}", await site.Browser(cookie).GetStringAsync("/api/v1/user/currency"));
        Assert.Equal(HttpStatusCode.NoContent, (await site.Browser().GetAsync("/api/v1/user/currency")).StatusCode);
    }
}

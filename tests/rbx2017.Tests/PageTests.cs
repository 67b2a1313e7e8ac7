using System.Net;

namespace rbx2017.Tests;

[Collection("rbx2017")]
public class PageTests(Rbx2017 site)
{
    [Fact]
    public async Task IndexShowsTheSettingsCaptchaKeyAndTheLogInFormAndHomeAnswers()
    {
        var index = await site.Browser().GetStringAsync("/");
        Assert.Contains("data-sitekey=\"6LeIxAcTAAAAAJcZVRqyHh71UMIEGNQ_MXjiZKhI\"", index);
        Assert.Contains("__RequestVerificationToken", index);

        Assert.Equal(HttpStatusCode.OK, (await site.Browser().GetAsync("/home")).StatusCode);
    }

    [Fact]
    public async Task AProfileShowsNameAndJoinDateAndAnUnknownIdIs404()
    {
        var (id, name, _) = Rbx2017.User();
        var profile = await site.Browser().GetStringAsync($"/users/{id}/profile");
        Assert.Contains($"<h1>{name}</h1>", profile);
        Assert.Contains("Joined: 2017-03-04 05:06:07", profile);

        Assert.Equal(HttpStatusCode.NotFound, (await site.Browser().GetAsync("/users/999999999/profile")).StatusCode);
    }

    [Fact]
    public async Task TheAdminPageGreetsAMemberAndIs404ToOthers()
    {
        var member = Rbx2017.User(membership: "1");
        Assert.Contains($"Logged in as {member.name}", await site.Browser(member.cookie).GetStringAsync("/Admi"));

        var plain = Rbx2017.User();
        Assert.Equal(HttpStatusCode.NotFound, (await site.Browser(plain.cookie).GetAsync("/Admi")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await site.Browser().GetAsync("/Admi")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await site.Browser("no-such-session").GetAsync("/Admi")).StatusCode);
    }

    [Theory]
    [InlineData(401, "401: Unauthorized")]
    [InlineData(403, "403: Not Found!")]
    [InlineData(404, "404: Not Found!")]
    [InlineData(500, "500: A Error Occured!")]
    [InlineData(418, "404: Not Found!")]
    public async Task TheErrorPageTitlesEachCode(int code, string heading)
    {
        var response = await site.Browser().GetAsync($"/request-error?code={code}");
        Assert.Contains($"<h1>{heading}</h1>", await response.Content.ReadAsStringAsync());
        Assert.Equal(code == 401, response.Headers.TryGetValues("Set-Cookie", out var set) && set.Any(c => c.StartsWith(".ROBLOSECURITY=;")));
    }
}

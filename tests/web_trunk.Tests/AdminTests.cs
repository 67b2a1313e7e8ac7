using System.Net;
using Amazon.S3.Model;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Tests;

// The admin pages and invite keys.
[Collection("web_trunk")]
public class AdminTests(WebTrunk site)
{
    [Fact]
    public async Task TheAdminPageOpensForStaffWithTheirNameAndHeadshot()
    {
        var (id, cookie) = WebTrunk.StaffUser();
        var browser = site.Browser(cookie);
        await AmazonS3.PutObjectAsync(new PutObjectRequest
        {
            BucketName = "assets", Key = $"avatar/{id}.png", ContentType = "image/png", InputStream = new MemoryStream([0x89, 0x50, 0x4E, 0x47])
        });

        var response = await browser.GetAsync("/Admi");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var page = await response.Content.ReadAsStringAsync();
        Assert.Contains($"<span id=\"username\">{WebTrunk.Scalar<string>("SELECT username FROM users WHERE id = @id", ("id", id))}</span>", page);
        Assert.Contains($"<img id=\"headshot\" src=\"/avatar/{id}.png\"", page);
    }

    [Fact]
    public async Task UsersNotOnTheStaffListAndVisitorsAreSentToThe403Page()
    {
        var (userId, _, cookie) = await site.NewUser();
        foreach (var browser in new[] { site.Browser(cookie), site.Browser() })
        {
            Assert.Equal("/request-error?code=403", (await browser.GetAsync("/Admi")).Headers.Location?.OriginalString);
            Assert.Equal("/request-error?code=403", (await browser.GetAsync($"/Admi/UserInfo?UserId={userId}")).Headers.Location?.OriginalString);
        }
    }

    [Fact]
    public async Task UserInfoShowsTheUsersRecordAndAnUnknownIdGoesTo404()
    {
        var (_, cookie) = WebTrunk.StaffUser();
        var (id, name, _) = await site.NewUser();
        WebTrunk.Scalar<object>("UPDATE users SET robux = 12345, membership = 2, status = 1, description = @d, lastonline = now() - interval '3 days 1 hour' WHERE id = @id",
            ("d", "about " + name), ("id", id));
        var browser = site.Browser(cookie);

        var page = await browser.GetStringAsync($"/Admi/UserInfo?UserId={id}");
        Assert.Contains($"<a href=\"/users/{id}/profile\">{name}</a>", page);
        Assert.Contains($"<td id=\"join-date\">{WebTrunk.Scalar<DateTime>("SELECT joindate FROM users WHERE id = @id", ("id", id))}</td>", page);
        Assert.Contains("<td id=\"last-online\">3 days ago</td>", page);
        Assert.Contains("<td id=\"account-status\">Warned</td>", page);
        Assert.Contains("<td id=\"membership\">TurboBuildersClub</td>", page);
        Assert.Contains($"<td id=\"robux\">{12345:N0}</td>", page);
        Assert.Contains($"<td id=\"description\">about {name}</td>", page);

        var unknown = await browser.GetAsync($"/Admi/UserInfo?UserId={long.MaxValue}");
        Assert.Equal("/request-error?code=404", unknown.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task AStaffMadeInviteKeySignsUpOnceAndUnknownKeysAreRefused()
    {
        var (staffId, cookie) = WebTrunk.StaffUser();
        var key = await (await site.Browser(cookie).PostAsync("/admin/generate-invite-key", null)).Content.ReadAsStringAsync();
        Assert.Equal(staffId, WebTrunk.Scalar<long>("SELECT createdby FROM invitekeys WHERE invitekeyuuid = @k AND NOT used", ("k", key)));

        Task<HttpResponseMessage> SignUp(string inviteKey) => site.SignUp("k" + Guid.NewGuid().ToString("N")[..10] + "3", inviteKey);

        var first = await SignUp(key);
        Assert.Equal(HttpStatusCode.OK, first.StatusCode);
        Assert.NotNull(WebTrunk.SessionCookie(first));
        Assert.True(WebTrunk.Scalar<bool>("SELECT used AND usedby IS NOT NULL FROM invitekeys WHERE invitekeyuuid = @k", ("k", key)));

        foreach (var refused in new[] { key, Guid.NewGuid().ToString() })
        {
            var again = await SignUp(refused);
            Assert.False(again.IsSuccessStatusCode);
            Assert.Contains("Invalid InviteKey", await again.Content.ReadAsStringAsync());
        }
    }

    [Fact]
    public async Task OnlyStaffGenerateInviteKeys()
    {
        var (userId, _, cookie) = await site.NewUser();
        var response = await site.Browser(cookie).PostAsync("/admin/generate-invite-key", null);
        Assert.Equal("{\"code\":0,\"message\":\"Unauthorized\"}", await response.Content.ReadAsStringAsync());
        Assert.Equal(0, WebTrunk.Scalar<long>("SELECT count(*) FROM invitekeys WHERE createdby = @id", ("id", userId)));
    }

    [Fact]
    public async Task TheUploadRequestPageSendsATicketHolderToTheUploadSiteAndShowsOthersThePartial()
    {
        var (_, name, cookie) = await site.NewUser();
        var (_, _, holder) = await site.NewUser();
        WebTrunk.Scalar<object>("INSERT INTO authentication_tickets (ticket) VALUES (@t)", ("t", holder));

        var without = await site.Browser(cookie).GetAsync("/Admi/RequestUpload");
        Assert.Equal("https://www.revival.example/404", without.Headers.Location?.OriginalString);
        var partial = await without.Content.ReadAsStringAsync();
        Assert.Contains($"{name}, your session has no upload ticket.", partial);

        var with = await site.Browser(holder).GetAsync("/Admi/RequestUpload");
        Assert.Equal($"https://upload.revival.example/admi?ticket={holder}", with.Headers.Location?.OriginalString);

        Assert.Equal("/auth", (await site.Browser().GetAsync("/Admi/RequestUpload")).Headers.Location?.OriginalString);

        // the partial's form posts back with its antiforgery token
        var token = partial.Split("name=\"__RequestVerificationToken\" type=\"hidden\" value=\"")[1].Split('"')[0];
        var antiforgery = without.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]).Single(c => c.StartsWith(".AspNetCore.Antiforgery"));
        async Task<HttpResponseMessage> Post(string session)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/Admi/RequestUpload")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["__RequestVerificationToken"] = token })
            };
            request.Headers.Add("Cookie", $".ROBLOSECURITY={session}; {antiforgery}");
            return await site.Browser().SendAsync(request);
        }
        Assert.Equal("/request-error?code=404", (await Post(cookie)).Headers.Location?.OriginalString);
        Assert.Equal($"https://upload.revival.example/admi?ticket={holder}", (await Post(holder)).Headers.Location?.OriginalString);
    }
}

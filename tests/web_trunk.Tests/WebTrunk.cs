using System.Net;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace web_trunk.Tests;

// The program started through its own Program, against the database in appsettings.json.
public class WebTrunk : WebApplicationFactory<Program>
{
    public const string ConnectionString = "Host=localhost;Username=postgres;Password=postgres;Database=web_trunk;Pooling=false";

    // the repository's web_trunk folder, where the setup step put its keys
    public static readonly string Folder = Path.Combine(FindRoot(AppContext.BaseDirectory), "web_trunk");

    static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "web.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir));

    public WebTrunk()
    {
        Environment.SetEnvironmentVariable("Settings__FilesDirectory", Folder);
        Environment.SetEnvironmentVariable("Settings__RccPath", Path.Combine(Folder, "../stubs/RCCService/bin/Debug/net10.0/RCCService"));
    }

    // the test server gives no remote address; the log-in reads it
    protected override void ConfigureWebHost(IWebHostBuilder builder)
        => builder.ConfigureServices(services => services.AddSingleton<IStartupFilter, LoopbackClient>());

    class LoopbackClient : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextMiddleware) =>
            {
                context.Connection.RemoteIpAddress ??= IPAddress.Loopback;
                return nextMiddleware(context);
            });
            next(app);
        };
    }

    public HttpClient Browser(string cookie = null, string host = "localhost")
    {
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = false, BaseAddress = new Uri($"http://{host}") });
        if (cookie != null)
            client.DefaultRequestHeaders.Add("Cookie", $".ROBLOSECURITY={cookie}");
        return client;
    }

    public HttpClient GameClient()
    {
        var client = Browser();
        client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("Roblox", "WinInet"));
        client.DefaultRequestHeaders.Add("Requester", "Client");
        return client;
    }

    public static T Scalar<T>(string sql, params (string, object)[] args)
    {
        using var conn = new NpgsqlConnection(ConnectionString);
        conn.Open();
        using var cmd = new NpgsqlCommand(sql, conn);
        foreach (var (name, value) in args)
            cmd.Parameters.AddWithValue(name, value);
        return (T)cmd.ExecuteScalar();
    }

    // An invite key that the sign-up takes.
    public static string InviteKey()
    {
        var key = Guid.NewGuid().ToString();
        Scalar<object>("INSERT INTO invitekeys (invitekeyuuid) VALUES (@k)", ("k", key));
        return key;
    }

    // The sign-up form posted to /api/v1/users/signup by a visitor.
    public Task<HttpResponseMessage> SignUp(string name, string inviteKey, string password = "password123")
        => Browser().PostAsync("/api/v1/users/signup", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["username"] = name, ["password"] = password, ["invitekey"] = inviteKey
        }));

    // A new user signed up through /api/v1/users/signup, which logs them in; returns (id, name, cookie).
    public async Task<(long id, string name, string cookie)> NewUser(string password = "password123")
    {
        var name = "u" + Guid.NewGuid().ToString("N")[..9] + "7";
        var response = await SignUp(name, InviteKey(), password);
        response.EnsureSuccessStatusCode();
        return (Scalar<long>("SELECT id FROM users WHERE username = @n", ("n", name)), name, SessionCookie(response));
    }

    // The .ROBLOSECURITY value a response sets.
    public static string SessionCookie(HttpResponseMessage response)
        => response.Headers.TryGetValues("Set-Cookie", out var cookies)
            ? cookies.Select(c => c.Split(';')[0]).Where(c => c.StartsWith(".ROBLOSECURITY=")).Select(c => c[".ROBLOSECURITY=".Length..]).LastOrDefault(c => c != "")
            : null;

    // A user with a live session, as the log-in stores it; returns (id, cookie).
    public static (long id, string cookie) UserWithSession(string name = null)
    {
        name ??= "u" + Guid.NewGuid().ToString("N")[..10];
        var id = Scalar<long>("INSERT INTO users (username) VALUES (@n) RETURNING id", ("n", name));
        return (id, Session(id));
    }

    // A new live session of the user, as the log-in stores it; returns its cookie.
    static string Session(long id)
    {
        var cookie = Guid.NewGuid().ToString("N");
        Scalar<object>("INSERT INTO sessions (id, key, expiration) VALUES (@id, @k, now() + interval '1 day')", ("id", id), ("k", cookie));
        return cookie;
    }

    // A live session, as the log-in stores it, of the user whose id is the first on the code's own staff list
    // (AdminFramework.Staff); returns (id, cookie).
    public static (long id, string cookie) StaffUser()
    {
        var id = web_trunk.Web.Framework.Website.AdminFramework.Staff[0];
        Scalar<object>("INSERT INTO users (id, username) VALUES (@id, @n) ON CONFLICT (id) DO NOTHING", ("id", id), ("n", "staff" + id));
        return (id, Session(id));
    }
}

[CollectionDefinition("web_trunk")]
public class WebTrunkCollection : ICollectionFixture<WebTrunk> { }

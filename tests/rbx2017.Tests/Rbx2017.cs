using System.Net;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace rbx2017.Tests;

// The program started through its own Program, against the database in appsettings.json.
public class Rbx2017 : WebApplicationFactory<Program>
{
    public const string ConnectionString = "Host=localhost;Username=postgres;Password=postgres;Database=rbx2017;Pooling=false";

    // A test request has no socket: give it the addresses a local one has.
    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.ConfigureServices(services => services.AddSingleton<IStartupFilter>(new Addresses()));

    class Addresses : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, go) =>
            {
                context.Connection.LocalIpAddress ??= IPAddress.Loopback;
                context.Connection.RemoteIpAddress ??= IPAddress.Loopback;
                return go();
            });
            next(app);
        };
    }

    public HttpClient Browser(string cookie = null)
    {
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = false });
        if (cookie != null)
            client.DefaultRequestHeaders.Add("Cookie", $".HBCOOK={cookie}");
        return client;
    }

    public HttpClient GameClient()
    {
        var client = Browser();
        client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("Roblox", "WinInet"));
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

    public static string NewName() => "u" + Guid.NewGuid().ToString("N")[..12];

    // A user with a stored session, as sign-up and log-in make them; returns (id, name, cookie).
    public static (long id, string name, string cookie) User(string membership = "0", long coins = 0)
    {
        var name = NewName();
        var id = Scalar<long>(@"INSERT INTO ""Users"" (username, password, membership, ""joinDate"", coins) VALUES (@n, @p, @m, '2017-03-04 05:06:07', @c) RETURNING userid",
            ("n", name), ("p", BCrypt.Net.BCrypt.HashPassword("hunter22")), ("m", membership), ("c", coins));
        var cookie = "_moonwalker" + Guid.NewGuid().ToString("N");
        Scalar<object>(@"INSERT INTO ""Sessions"" (""userId"", cookie) VALUES (@id, @c)", ("id", id), ("c", cookie));
        return (id, name, cookie);
    }
}

[CollectionDefinition("rbx2017")]
public class Rbx2017Collection : ICollectionFixture<Rbx2017> { }

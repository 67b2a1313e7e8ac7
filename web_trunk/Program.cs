using web_trunk.Web;
using web_trunk.Web.Framework.Roblox;
using web_trunk.Web.Framework.Website;
using web_trunk.Web.Middleware;

var builder = WebApplication.CreateBuilder(args);
// the secrets the setup step makes (see README)
builder.Configuration.AddJsonFile("Keys/settings.json", optional: true);
builder.Configuration.AddEnvironmentVariables();

foreach (var setting in typeof(Settings).GetProperties())
{
    var value = builder.Configuration[$"Settings:{setting.Name}"];
    if (value != null)
        setting.SetValue(null, Convert.ChangeType(value, setting.PropertyType));
}

DatabaseFramework.Configure(builder.Configuration.GetConnectionString("Database"));
SignatureFramework.Setup();
// the site's word filter: the word list that the game's chat filter reads
FilteringFramework.ClientFilteredWords = System.Text.Json.JsonSerializer.Deserialize<string[]>(File.ReadAllText("Content/Configuration/swearWords.json"));

builder.Services.AddHttpContextAccessor();
builder.Services.AddControllers();
builder.Services.AddRazorPages();
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();

var app = builder.Build();

app.UseStaticFiles();
app.UseSession();
app.UseMiddleware<ErrorMiddleware>();
app.UseMiddleware<PathMiddleware>();
app.UseMiddleware<RateLimitMiddleware>();
app.UseMiddleware<OnlineMiddleware>();

app.MapControllers();
app.MapRazorPages();

app.Run();

public partial class Program { }

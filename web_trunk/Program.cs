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

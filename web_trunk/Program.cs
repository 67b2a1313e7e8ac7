using web_trunk.Web;
using web_trunk.Web.Framework.Website;
using web_trunk.Web.Middleware;

var builder = WebApplication.CreateBuilder(args);

foreach (var setting in typeof(Settings).GetProperties())
{
    var value = builder.Configuration[$"Settings:{setting.Name}"];
    if (value != null)
        setting.SetValue(null, Convert.ChangeType(value, setting.PropertyType));
}

DatabaseFramework.Configure(builder.Configuration.GetConnectionString("Database"));

builder.Services.AddControllers();
builder.Services.AddRazorPages();

var app = builder.Build();

app.UseMiddleware<ErrorMiddleware>();
app.UseMiddleware<PathMiddleware>();
app.UseMiddleware<RateLimitMiddleware>();
app.UseMiddleware<OnlineMiddleware>();

app.MapControllers();
app.MapRazorPages();

app.Run();

public partial class Program { }

using rbx2017.Web;
using rbx2017.Web.Framework;

var builder = WebApplication.CreateBuilder(args);

foreach (var setting in typeof(Settings).GetProperties())
{
    var value = builder.Configuration[$"Settings:{setting.Name}"];
    if (value != null)
        setting.SetValue(null, Convert.ChangeType(value, setting.PropertyType));
}

DatabaseFramework.Configure(builder.Configuration.GetConnectionString("Database"));

builder.Services.AddControllers();
// GET /newlogin is the page; POST /NewLogin goes to LoginController.Login
builder.Services.AddRazorPages(options => options.Conventions.AddPageRouteModelConvention("/NewLogin",
    page => page.Selectors[0].AttributeRouteModel.Order = 1));
builder.Services.AddAntiforgery();

var app = builder.Build();

SignatureFramework.Setup();

app.UseStaticFiles();

app.MapControllers();
app.MapRazorPages();

app.Run();

public partial class Program { }

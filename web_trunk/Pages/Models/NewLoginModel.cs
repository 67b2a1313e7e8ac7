using Microsoft.AspNetCore.Mvc;
using web_trunk.Framework.Rendering;
using web_trunk.Web.Framework.Roblox;
using Microsoft.AspNetCore.Mvc.RazorPages;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models;

public partial class NewLoginModel : PageModel
{
    public UserFramework UserController;
    public IActionResult OnGet()
    {
        if (SessionHandler.TryAuthenticateSession(Request, Response, new SingleSignOnOptions
            {
                cachedRequest = true
            }))
        {
            return Redirect("/home");
        }

        UserController = new UserFramework();
        // Return the page that contains the login form
        return Page();
    }
}

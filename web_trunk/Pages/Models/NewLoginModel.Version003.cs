/*
 * Authenticates the visitor through a new UserFramework. Only a launcher-only auth type gets the
 * login page, and any other result redirects to the index page.
 */
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models;

public partial class NewLoginModel
{
    private IActionResult OnGet003()
    {
        UserController = new UserFramework();
        UserController.AuthenticateUserForWebsite();
        if (UserController.site_authtype == UnifiedAuthType.OnlyLauncher)
        {
            return Page();
        }
        return RedirectToPage("index");
    }
}

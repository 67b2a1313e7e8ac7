using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models;

public class NewLoginModel : PageModel
{
    public UserFramework UserController;
    public IActionResult OnGet()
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

using web_trunk.Web.Framework.Models;

namespace web_trunk.Pages.Models;

public class IndexModel : PageModel
{
    public IActionResult OnGet()
    {
        if (GlobalObjects.sandboxId != null) // this website is a sandbox
        {
            return Redirect(Constants.roblox_website + "/IDE");
        }
        return Redirect(Constants.roblox_website + "/home");
    }
}

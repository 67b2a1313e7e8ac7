/*
 * Routes the root URL under the configured base URL, sending sandbox sites to /IDE and all other
 * sites to /home.
 */
using web_trunk.Web.Framework.Models;

namespace web_trunk.Pages.Models;

public partial class IndexModel
{
    private IActionResult OnGet003()
    {
        if (GlobalObjects.sandboxId != null) // this website is a sandbox
        {
            return Redirect(Web.Settings.BaseUrl + "/IDE");
        }
        return Redirect(Web.Settings.BaseUrl + "/home");
    }
}

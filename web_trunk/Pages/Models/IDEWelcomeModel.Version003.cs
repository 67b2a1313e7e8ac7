/*
 * Serves the IDE welcome page only when the site runs as a sandbox, and otherwise permanently
 * redirects to the root. It loads the current user's name and id.
 */
using web_trunk.Pages.Models.APIs;

namespace web_trunk.Pages.Models;

public partial class IDEWelcomeModel
{

    private IActionResult OnGet003()
    {
        if (GlobalObjects.sandboxId == null) // this website is not a sandbox
        {
            return RedirectPermanent("/");
        }
        UserData authUserReturn = DatabaseConns.GlobalUserInfo.FetchUserInfoFromDatabase(AuthModel.userInfo.id);
        this.username = authUserReturn.username;
        this.UserId = AuthModel.userInfo.id;
        return Page();
    }
}

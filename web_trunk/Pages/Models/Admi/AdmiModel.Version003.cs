/*
 * Gates the admin page's GET and POST behind website authentication and a minimum rank. A pending
 * auth redirect is returned as is, a rank below 2 gets a permanent redirect to /home, and anyone
 * else gets the page.
 */
using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models.Admi;

public partial class AdmiModel
{
    private IActionResult OnGet003()
    {
        AuthReturn authReturn = AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite).GetAwaiter().GetResult();
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        // Ranks 0 and 1 fail this check, while rank 2 and above pass.
        if (AuthModel.userInfo.rank < 2)
        {
            return RedirectPermanent("/home");
        }
        return Page();
    }

    private IActionResult OnPost003()
    {
        AuthReturn authReturn = AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite).GetAwaiter().GetResult();
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        if (AuthModel.userInfo.rank < 2)
        {
            return RedirectPermanent("/home");
        }
        return Page();
    }
}

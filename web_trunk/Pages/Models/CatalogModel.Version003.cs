/*
 * Renders the catalog page only after website authentication, and returns any pending auth
 * redirect instead of the page.
 */
namespace web_trunk.Pages.Models;

public partial class CatalogModel
{
    private IActionResult OnGet003()
    {
        AuthReturn authReturn = AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite).GetAwaiter().GetResult();
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        return Page();
    }
}

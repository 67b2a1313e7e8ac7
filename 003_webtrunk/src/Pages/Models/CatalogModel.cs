namespace web_trunk.Pages.Models;

public class CatalogModel : PageModel
{
    public AuthenticationModel AuthModel;
    public IActionResult OnGet()
    {
        AuthReturn authReturn = AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite).GetAwaiter().GetResult();
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        return Page();
    }
}

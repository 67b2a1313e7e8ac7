using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models.Admi;

public class AdmiModel : PageModel
{
    public string username { get; set; }
    public long userId { get; set; }
    public string inviteKey { get; set; }
    public bool isGenerating { get; set; }
    public string userHeadshotUrl { get; set; }
    public AuthenticationModel AuthModel { get; set; } = new();

    public IActionResult OnGet()
    {
        AuthReturn authReturn = AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite).GetAwaiter().GetResult();
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        if ((int)AuthModel.userInfo.rank < 2)
        {
            return RedirectPermanent("/home");
        }
        return Page();
    }

    public IActionResult OnPost()
    {
        AuthReturn authReturn = AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite).GetAwaiter().GetResult();
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        return Page();
    }
}

using web_trunk.Pages.Models.APIs;

namespace web_trunk.Pages.Models;

public partial class FriendsModel : PageModel
{
    public AuthenticationModel AuthModel = new();
    public string username { get; set; }
    public long? UserId { get; set; }

    public async Task<IActionResult> OnGet(long userId)
    {
        AuthReturn authReturn = await AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite);
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        UserData authUserReturn = DatabaseConns.GlobalUserInfo.FetchUserInfoFromDatabase(userId);
        this.username = authUserReturn.username;
        this.UserId = userId;
        return Page();
    }
}

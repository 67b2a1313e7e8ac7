namespace web_trunk.Pages.Models;

public class IDEWelcomeModel : PageModel
{
    public AuthenticationModel AuthModel;
    public string username { get; set; }
    public long? UserId { get; set; }

    public IActionResult OnGet()
    {
        if (GlobalObjects.sandboxId == null) // this website is not a sandbox
        {
            return RedirectPermanent("/");
        }
        UserData authUserReturn = DatabaseConns.GlobalUserInfo.FetchUserInfoFromDatabase((long)AuthModel.userInfo.id);
        this.username = authUserReturn.username;
        this.UserId = AuthModel.userInfo.id;
        return Page();
    }
}

namespace web_trunk.Pages.Models;

public class InventoryModel : PageModel
{
    public AuthenticationModel AuthModel;
    public string username { get; set; }
    public long? UserId { get; set; }

    public void OnGet(long userId)
    {
        UserData authUserReturn = DatabaseConns.GlobalUserInfo.FetchUserInfoFromDatabase(userId);
        this.username = authUserReturn.username;
        this.UserId = userId;
    }
}

/*
 * Fills the inventory page's username and UserId from the userId argument.
 */
using web_trunk.Pages.Models.APIs;

namespace web_trunk.Pages.Models;

public partial class InventoryModel
{
    private void OnGet003(long userId)
    {
        UserData authUserReturn = DatabaseConns.GlobalUserInfo.FetchUserInfoFromDatabase(userId);
        this.username = authUserReturn.username;
        this.UserId = userId;
    }
}

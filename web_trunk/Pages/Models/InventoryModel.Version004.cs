using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using web_trunk.Framework.Rendering;

namespace web_trunk.Pages.Models;

public partial class InventoryModel
{
    private void OnGet004(long userId)
    {
        AuthModel = new AuthenticationModel();        
        AuthModel.Setup(Request.Cookies[SessionHandler.IdentityName]);
    }
}

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using web_trunk.Framework.Rendering;

namespace web_trunk.Pages.Models;

public class InventoryModel : PageModel
{
    public AuthenticationModel AuthModel;
    
    public string? username { get; set; }
    public long? UserId { get; set; }
    public void OnGet(long userId)
    {
        AuthModel = new AuthenticationModel();        
        AuthModel.Setup(Request.Cookies[SessionHandler.IdentityName]);
    }
}

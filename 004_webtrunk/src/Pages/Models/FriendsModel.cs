using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using web_trunk.Framework.Rendering;
using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Pages.Models;

public class FriendsModel : PageModel
{
    public AuthenticationModel AuthModel;
    public string? username { get; set; }
    public long? UserId { get; set; }

    public async Task<IActionResult> OnGet(long userId)
    {
        var userSession = SessionHandler.FetchSession(Request, Response);
        
        if (userSession == null) // no authentication ticket
            return new RedirectResult("/login");
        
        AuthModel = new AuthenticationModel();
        AuthModel.Setup(Request.Cookies[SessionHandler.IdentityName]);
        
        return Page();    
    }
}

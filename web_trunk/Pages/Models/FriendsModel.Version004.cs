using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using web_trunk.Framework.Rendering;
using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Pages.Models;

public partial class FriendsModel
{
    private async Task<IActionResult> OnGet004(long userId)
    {
        var userSession = SessionHandler.FetchSession(Request, Response);
        
        if (userSession == null) // no authentication ticket
            return new RedirectResult("/login");
        
        AuthModel = new AuthenticationModel();
        AuthModel.Setup(Request.Cookies[SessionHandler.IdentityName]);
        
        return Page();    
    }
}

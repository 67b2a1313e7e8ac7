using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Newtonsoft.Json;
using web_trunk.Framework.Rendering;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Pages.Models;

public partial class HomeModel
{


    private string GetMembershipHtml004(long userId)
    {
        switch ((int)DbFunctions.FetchUserDataValue(userId, "membership")!)
        {
            default:
                return String.Empty;
            case 1:
                return "<li><div class=\"rbx-menu-item\" style=\"margin:auto; background-image: url('/assets/images/RightRail/RightNavStateEndorsement_Builders.png')\"></div></li>";
            case 2:
                return "<li><div class=\"rbx-menu-item\" style=\"margin:auto; background-image: url('/assets/images/RightRail/RightNavStateEndorsement_Member.png')\"></div></li>";
            case 4:
                return "<li><div class=\"rbx-menu-item\" style=\"margin:auto; background-image: url('/assets/images/RightRail/RightNavStateEndorsement_Builders.png')\"></div></li>";
        }
    }
    
    private async Task<IActionResult> OnGet004(long code)
    {
        if (!SessionHandler.TryAuthenticateSession(Request, Response, new SingleSignOnOptions
            {
                cachedRequest = true
            }))
        {
            return new RedirectResult("/login");
        }
        
        AuthModel = new AuthenticationModel();

        AuthModel.Setup(Request.Cookies[SessionHandler.IdentityName]);
        
        MembershipHtml = GetMembershipHtml(AuthModel.userId);

        return Page();
    }
}

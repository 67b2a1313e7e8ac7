/*
 * Handles GET by authenticating from the identity cookie, then loading the user's inventory items
 * as places into GameList; GetGameImage builds a fixed-size thumbnail URL for an asset id.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;
using web_trunk.Framework.Rendering;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Pages.Models;

public partial class MoreResultsCached : PageModel
{
    public AuthenticationModel AuthModel;
    
    public async Task OnGet()
    {
        AuthModel = new AuthenticationModel();
        
        // A missing cookie is passed on as null here, with no empty-string fallback.
        AuthModel.Setup(Request.Cookies[SessionHandler.IdentityName]);
        
        GameList = DbFunctions.FetchAllInventoryItemsAsPlace(AuthModel.userId);
    }

    public string GetGameImage(long assetId)
    {
        return $"https://www.game-portal.example/asset/?id={assetId}&width=768&height=432&aspect=true";
    }
}

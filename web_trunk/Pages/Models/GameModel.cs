using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using web_trunk.Framework.Rendering;
using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Pages.Models;

public partial class GameModel : PageModel
{
    public AuthenticationModel AuthModel;
    public dynamic? assetInfo { get; set; }

    public string? creatorUsername { get; set; }
    public string? formattedCreationDate { get; set; }
    public string? formattedUpdateDate { get; set; }

    public bool IsMobile { get; set; }

    public async Task<IActionResult> OnGet(long assetId)
    {
        if (SessionHandler.TryAuthenticateSession(Request, Response, new SingleSignOnOptions
            {
                cachedRequest = true
            }))
        {
            SessionHandler.FetchSession(Request, Response);
        }
        
        if (assetId < 30)
        {
            // placeholder place
            return new RedirectResult("/game/senkoengine30");
        }
        
        assetInfo = DbFunctions.FetchAssetInfo(assetId);
        
        if (assetInfo == null)
            return new NotFoundResult();
        
        creatorUsername = (string) DbFunctions.FetchUserDataValue(assetInfo.creator, "username")!;

        if (assetInfo.placeVersion < 1)
        {
            return new RedirectResult($"/messages/notapproved?placeid={assetId}");
        }

        if (assetInfo.creatorType == 0)
        {
            // group
            creatorUsername = (string) DbFunctions.FetchGroupDataValue(assetInfo.creator, "groupName")!;
        }

        
        AuthModel = new AuthenticationModel();
        
        AuthModel.Setup(Request.Cookies[SessionHandler.IdentityName]);
        

        formattedCreationDate = ((DateTime)assetInfo.created!).ToString("MM/dd/yyyy");
        formattedUpdateDate = ((DateTime)assetInfo.updated!).ToString("MM/dd/yyyy");

        
        return Page();
    }
    
    
    public string GetGameImage(long assetId)
    {
        if (assetInfo.moderationStatus != 1)
            return "reviewing-large";

        return $"{Web.Settings.BaseUrl}/asset/?id={assetInfo.id}&width=768&height=432&aspect=true";
    }
}

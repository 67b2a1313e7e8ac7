using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using web_trunk.Framework.Rendering;
using web_trunk.Web.Framework.Roblox;
using web_trunk.Web.Framework.Utilities;

namespace web_trunk.Pages.Models;

public partial class ItemModel : PageModel
{
    public AuthenticationModel AuthModel;
    public dynamic? assetInfo { get; set; }

    public string purchaseButtonText { get; set; }
    public string? creatorUsername { get; set; }
    public string? imageUrl { get; set; }
    public string robuxTextAmount { get; set; }
    public long robuxLongAmount { get; set; }

    public async Task<IActionResult> OnGet(long assetId)
    {
        var query = DbFunctions.FetchAssetInfo(assetId);

        if (query == null)
            return new NotFoundResult();
        
        imageUrl = query.ImageUrl;

        AuthModel = new AuthenticationModel();
        
        AuthModel.Setup(Request.Cookies[SessionHandler.IdentityName]);

        assetInfo = query;
        
        if (assetInfo.creatorType == 0)
        {
            // group
            creatorUsername = (string) DbFunctions.FetchGroupDataValue(assetInfo.creator, "groupName")!;
        } else
        {
            creatorUsername = (string) DbFunctions.FetchUserDataValue(assetInfo.creator, "username")!;
        }
        
        if (assetInfo.Data != null)
        {
            creatorUsername = assetInfo.creatorName;
        }


        robuxLongAmount = assetInfo.price;
        robuxTextAmount = $"Buy for {assetInfo.price}";

        
        return Page();
    }

    public string SetupPurchaseButtonText() // breaks html markup
    {
        bool? hasRobux = AuthModel.userId == 0
            ? null
            : EconomyFramework.DoesUserHaveEnoughRobuxToPurchase(AuthModel.userId, assetInfo.id);

        if (hasRobux == null)
            return "<a id=\"login-button\" href=\"/login?returnUrl=" + Utilities.GetReturnUrl(Request) + "\" class=\"btn-primary-md\" style=\"display: inline-block; text-align: center; text-decoration: none; \"><span class=\"icon-shopping-cart\"></span>Log In</a>";
        
        // does user have robux?
        if (hasRobux == true) // if they exploit this in jQuery it the transaction/buy will still get denied so do whatever
            return "<button id=\"buy-field\" type=\"button\" class=\"btn-primary-md\" style=\"display: inline-block;\"><span class=\"icon-shopping-cart\"></span>" + robuxTextAmount + "</button>";
        
        // does not
        return "<button id=\"buy-field\" type=\"button\" class=\"btn-disabled-md\" style=\"display: inline-block;\"><span class=\"icon-robux-16x16\"></span>Not enough Robux</button>";
    }
}

using web_trunk.Web.Framework.Utilities;

namespace web_trunk.Pages.Models;

public class ItemModel : PageModel
{
    public AuthenticationModel AuthModel;
    public dynamic assetInfo { get; set; }
    public string purchaseButtonText { get; set; }
    public string creatorUsername { get; set; }
    public string imageUrl { get; set; }
    public string robuxTextAmount { get; set; }
    public long robuxLongAmount { get; set; }
    public string SetupPurchaseButtonText()
    {
        switch (assetInfo.asset_type)
        {
            case 1:
            case 2:
            case 8:
            case 11:
            case 12:
                break;
            case 13:
                purchaseButtonText = "Wear";
                break;
        }

        return purchaseButtonText;
    }

    public async Task<IActionResult> OnGet(long assetId)
    {
        AuthReturn authReturn = await AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite);
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        assetInfo = DatabaseConns.AssetData.FetchAssetInfoFromDatabase(assetId);
        var robuxAmount = assetInfo.robux_price;
        var creationDate = assetInfo.creation_date;
        var updatedDate = assetInfo.updated_date;
        var creatorId = assetInfo.creator_id;
        var userInfo = DatabaseConns.GlobalUserInfo.FetchUserInfoFromDatabase(creatorId);

        creatorUsername = userInfo.username;
        robuxTextAmount = "R$ " + robuxAmount;
        robuxLongAmount = robuxAmount;
        if (robuxAmount <= 0)
        {
            robuxLongAmount = 0;
            robuxTextAmount = "Off Sale";
        }

        SetupPurchaseButtonText();
        return Page();
    }
}

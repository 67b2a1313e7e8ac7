/*
 * Prepares an item page. After website authentication it loads the asset and its creator's
 * username, derives a display price and a numeric price, then sets the purchase button text.
 */
using web_trunk.Pages.Models.APIs;
using web_trunk.Web.Framework.Utilities;

namespace web_trunk.Pages.Models;

public partial class ItemModel
{
    private string SetupPurchaseButtonText003()
    {
        // Only asset_type 13 changes the text, to "Wear"; the listed types and any other type
        // leave purchaseButtonText unchanged.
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

    private async Task<IActionResult> OnGet003(long assetId)
    {
        AuthReturn authReturn = await AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite);
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        assetInfo = DatabaseConns.AssetData.FetchAssetInfoFromDatabase(assetId);
        var robuxAmount = assetInfo.robux_price;
        var creatorId = assetInfo.creator_id;
        var userInfo = DatabaseConns.GlobalUserInfo.FetchUserInfoFromDatabase(creatorId);

        creatorUsername = userInfo.username;
        robuxTextAmount = "R$ " + robuxAmount;
        robuxLongAmount = robuxAmount;
        // A price of zero or less shows as Off Sale with a numeric price of 0. For example, a
        // price of 25 keeps its labelled text and sets robuxLongAmount to 25.
        if (robuxAmount <= 0)
        {
            robuxLongAmount = 0;
            robuxTextAmount = "Off Sale";
        }

        SetupPurchaseButtonText();
        return Page();
    }
}

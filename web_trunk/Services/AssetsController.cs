using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Services;

// an asset's product information for the game's MarketplaceService, as the catalog keeps it
public static class AssetsController
{
    public static object GetAssetInfo(long assetId) => AssetFramework.GetAssetInfoById(assetId);
}

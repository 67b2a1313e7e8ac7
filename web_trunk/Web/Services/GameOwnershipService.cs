using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Web.Services;

// whether a player owns an asset, from the economy's inventory
public static class GameOwnershipService
{
    public static Task<bool> OwnsAsset(long assetId, long userId) => EconomyFramework.DoesUserOwnAsset(userId, assetId);
}

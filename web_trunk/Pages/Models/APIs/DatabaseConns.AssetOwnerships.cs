using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Pages.Models.APIs;

public static partial class DatabaseConns
{
    // the items users own, as the catalog keeps them (DbFunctions' asset members)
    public static class AssetOwnerships
    {
        // the user's items of that asset type, for the avatar page's wardrobe
        public static Task<IEnumerable<dynamic>> FetchForUserBody(long userId, int assetType)
            => Task.FromResult<IEnumerable<dynamic>>(DbFunctions.FetchAllOwnedAssets(userId, assetType));
    }
}

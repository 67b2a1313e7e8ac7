using Dapper;
using web_trunk.Web;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Services;

// a player's avatar as the game fetches it, read from what the avatar pages store (AvatarFramework) and the catalog's assets
public static class AvatarService
{
    public static string GetAvatarType(long userId) => AvatarFramework.GetPlayerAvatarType(userId);

    public static long[] GetUserAccessories(long userId) => AvatarFramework.GetUserWearingAssets(userId).Result;

    public static int GetAssetTypeFromAsset(long assetId)
    {
        using var conn = DatabaseFramework.connection;
        return conn.ExecuteScalar<int>("SELECT type FROM assets WHERE id = @assetId", new { assetId });
    }

    public static object GetBodyColorsForUser(long userId) => AvatarFramework.GetPlayerBodyColors(userId).Result;

    public static string GetBodyColorsUrlForUser(long placeId, long userId) => $"{Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}&placeId={placeId}";

    // the animations the player wears (avatars.wearinganimations)
    public static object GetAnimations(long userId)
    {
        using var conn = DatabaseFramework.connection;
        return conn.ExecuteScalar("SELECT wearinganimations FROM avatars WHERE userid = @userId", new { userId });
    }

    // the site stores no body scales: every avatar has the standard ones
    public static object GetScales(long userId) => new { height = 1.0, width = 1.0, head = 1.0, depth = 1.0, proportion = 0.0, bodyType = 0.0 };
}

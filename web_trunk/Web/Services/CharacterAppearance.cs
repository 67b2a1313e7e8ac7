using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Services;

// the character a player appears as in a place: the URL of their body colours, then of each asset they wear, joined by ';'
public static class CharacterAppearance
{
    public static async Task<object> LoadAppearanceData(long userId, long placeId)
        => string.Join(";", new[] { $"{Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}" }
            .Concat((await AvatarFramework.GetUserWearingAssets(userId)).Select(assetId => $"{Settings.BaseUrl}/Asset/?id={assetId}")));
}

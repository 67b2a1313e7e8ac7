using rbx2017.Web.Framework;

namespace rbx2017.Services;

public static class AssetsService
{
    // A new user's body colours (the classic yellow, blue and green) and a character with no custom head.
    public static async Task SetupCharacter(long userId, string contentPath)
    {
        using var database = DatabaseFramework.connection;

        database.BasicInsert("AvatarColours", new() {
            { "userId", userId }, { "Head", 24 }, { "Torso", 23 }, { "RightArm", 24 },
            { "LeftArm", 24 }, { "RightLeg", 119 }, { "LeftLeg", 119 }
        });
        database.BasicInsert("Characters", new() { { "userId", userId }, { "customHead", "{}" } });
    }

    // The assets here are places: an asset's metadata is its game, or null.
    public static async Task<Models.Game?> GetAssetMetadataByIdFeature(Models.AssetQuery query)
    {
        using var database = DatabaseFramework.connection;

        return database.BasicSelect<Models.Game>("*", $@"""place_id"" = @id", new Dictionary<string, object?>() { { "@id", query.id } })
            .FirstOrDefault();
    }
}

using Dapper;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;

namespace RobloxWebBlox.Web.Framework;

public static class AssetHandler
{
    // a new asset of that type owned by the user (a row of assets, named by its type until the caller describes it); its id
    public static async Task<long> CreateAssetFramework(long userId, AssetType type)
    {
        await using var conn = DatabaseFramework.connection;
        return await conn.ExecuteScalarAsync<long>(
            "INSERT INTO assets (name, type, owneruserid) VALUES (@name, @type, @userId) RETURNING id",
            new { name = type.ToString(), type = (int)type, userId });
    }
}

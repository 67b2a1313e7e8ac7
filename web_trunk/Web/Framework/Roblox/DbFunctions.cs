using Dapper;
using web_trunk.Web.Enums;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Roblox;

public static class DbFunctions
{
    // a column of the user's row, or null when there is no such user or value
    public static object FetchUserDataValue(long userId, string column)
    {
        using var conn = DatabaseFramework.connection;
        var value = conn.ExecuteScalar($"SELECT {column} FROM users WHERE id = @userId", new { userId });
        return value is DBNull ? null : value;
    }

    // sets a column of the user's row to what change makes of its current value; the row stays locked from the read
    // to the write, so that two changes of one user's row run one after the other
    public static void ChangeUserDataValue(string column, long userId, Func<object, object> change)
    {
        using var conn = DatabaseFramework.connection;
        using var transaction = conn.BeginTransaction();
        var current = conn.ExecuteScalar($"SELECT {column} FROM users WHERE id = @userId FOR UPDATE", new { userId }, transaction);
        var value = change(current is DBNull ? null : current);
        conn.Execute($"UPDATE users SET {column} = @value WHERE id = @userId", new { value, userId }, transaction);
        transaction.Commit();
    }

    // asset members (catalog, items, economy), over the assets table

    const string AssetInfoSelect = @"SELECT a.id, a.name, a.description, a.type AS assettype, a.robuxprice AS price,
        a.owneruserid AS creator, CASE a.creatortype WHEN 'Group' THEN 0 ELSE 1 END AS creatortype, u.username AS creatorname,
        a.isforsale, a.moderationstatus, a.placeversion, a.created, a.updated, a.upvotes, a.downvotes
        FROM assets a LEFT JOIN users u ON u.id = a.owneruserid";

    static AssetInfo CompleteAssetInfo(AssetInfo info)
    {
        info.Votes = new AssetVotesResponse { upVotes = info.upvotes, downVotes = info.downvotes };
        info.ImageUrl = "data:image/webp;base64," + AssetFramework.GetAssetThumbnailImage(info.id);
        return info;
    }

    // the asset's info, or null when there is no such asset
    public static AssetInfo FetchAssetInfo(long assetId)
    {
        using var conn = DatabaseFramework.connection;
        var info = conn.QueryFirstOrDefault<AssetInfo>($"{AssetInfoSelect} WHERE a.id = @assetId", new { assetId });
        return info == null ? null : CompleteAssetInfo(info);
    }

    // the assets of that type the user owns
    public static IEnumerable<AssetInfo> FetchAllOwnedAssets(long userId, int assetType)
    {
        using var conn = DatabaseFramework.connection;
        return conn.Query<AssetInfo>($"{AssetInfoSelect} WHERE a.owneruserid = @userId AND a.type = @assetType ORDER BY a.created DESC",
            new { userId, assetType }).Select(CompleteAssetInfo).ToList();
    }

    // the places the user owns
    public static IEnumerable<AssetInfo> FetchAllInventoryItemsAsPlace(long userId) => FetchAllOwnedAssets(userId, (int)AssetType.Place);

    // null when there is no such asset; StatusCode 0 when moderation approved it (moderationstatus 1)
    public static (int StatusCode, string State)? VerifyAssetComplianceAgainstModeration(long assetId)
    {
        using var conn = DatabaseFramework.connection;
        var status = conn.ExecuteScalar<int?>("SELECT moderationstatus FROM assets WHERE id = @assetId", new { assetId });
        if (status == null)
            return null;
        return status == 1 ? (0, "Completed") : (1, status == 0 ? "Reviewing" : "Blocked");
    }

    // a column of the group's row, or null when there is no such group or value
    public static object FetchGroupDataValue(long groupId, string column)
    {
        using var conn = DatabaseFramework.connection;
        var value = conn.ExecuteScalar($"SELECT {column} FROM groups WHERE id = @groupId", new { groupId });
        return value is DBNull ? null : value;
    }
}

using Dapper;
using web_trunk.Objects;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Services;

public static partial class AssetService
{
    // the asset of that id with its price, or null when there is none
    public static rbx_asset GetAssetObject(long assetId)
    {
        using var conn = DatabaseFramework.connection;
        return conn.QueryFirstOrDefault<rbx_asset>("SELECT id, name, robuxprice AS price_robux FROM assets WHERE id = @assetId", new { assetId });
    }
}

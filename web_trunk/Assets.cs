using Dapper;
using web_trunk.Web.Framework.Website;

namespace web_trunk;

public static class Assets
{
    // a blank PNG (base64): the placeholder for an image or render that has no file
    public const string ErrorPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR42mNgAAIAAAUAAen63NgAAAAASUVORK5CYII=";

    // an item of the assets table
    public class Asset
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int AssetTypeId { get; set; }

        // the asset of that id, or null when there is none
        public static Asset GetAssetById(long assetId)
        {
            using var conn = DatabaseFramework.connection;
            return conn.QueryFirstOrDefault<Asset>("SELECT id, name, type AS assettypeid FROM assets WHERE id = @assetId", new { assetId });
        }

        public async Task IncreaseSalesCount()
        {
            await using var conn = DatabaseFramework.connection;
            await conn.ExecuteAsync("UPDATE assets SET sales = sales + 1 WHERE id = @Id", new { Id });
        }
    }
}

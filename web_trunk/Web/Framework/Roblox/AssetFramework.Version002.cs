using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;
using web_trunk.Web.Framework;

namespace web_trunk.Web.Framework.Roblox
{
    public partial class AssetFramework : ControllerBase
    {
        private static object GetAssetInfoById002(long assetId)
        {
            return new OkResult();
        }

        private static async Task<bool> DoesAssetExist002(long assetId)
        {
            return true;
        }

        private static async Task<object> GetUserOwnedAssets002(long userId)
        {
            return true;
        }

        private static string GetAssetThumbnailImage002(long assetId)
        {
            return "/Thumbs/Asset.ashx?assetId=" + assetId + "&width=256&height=256";
        }

        private static async Task SaveAssetRender002(long assetId, string base64)
        {
            return;
        }

        [HttpGet("asset")]
        private IActionResult AssetDelivery002(long? Id, long? assetversionid, long? serverplaceid, long? version)
        {
            var filepath = "Content/Assets/0.png";
            var mimeType = "image/png";
            if (Id.HasValue)
            {
                filepath = $"Content/Assets/{Id}.png";
            }
            byte[] imageArray = System.IO.File.ReadAllBytes(filepath);
            return File(imageArray, mimeType);
        }

        private static async Task<long> CreateAsset002(IFormFile file, string name, string description, int assettype, long creatorid, long? robuxprice, string creatortype, bool isforSale, bool isLimited, bool isLimitedUnique, int? remaining)
        {
            long AssetId = 500000001; // Some magic number offset to ensure no assetids collide with the catalog
            var conn = DatabaseFramework.connection;
            var tx = conn.BeginTransaction(); // no other creation reads the last id until this one is inserted
            new NpgsqlCommand("LOCK TABLE assets IN EXCLUSIVE MODE;", conn).ExecuteNonQuery();
            string query = "SELECT * FROM assets ORDER BY id;";
            NpgsqlCommand cmd2 = new NpgsqlCommand(query, conn);
            var results = cmd2.ExecuteReader();
            while (results.Read())
            {
                AssetId = long.Parse(results["id"].ToString()) + 1;
            }
            results.Close();
            string query2;
            query2 = "insert into assets (id,name,description,price,assettype,creatorid,createdat,updatedat,isforsale,islimited,islimitedunique,remaining,creatortype) VALUES (@id,@name,@description,@price,@assettype,@creatorid,@createdat,@updatedat,@isforsale,@islimited,@islimitedunique,@remaining,@creatortype);";
            NpgsqlCommand cmd3 = new NpgsqlCommand(query2, conn);
            cmd3.Parameters.AddWithValue("@id", AssetId);
            cmd3.Parameters.AddWithValue("@name", name);
            cmd3.Parameters.AddWithValue("@description",description);
            cmd3.Parameters.AddWithValue("@price", robuxprice.HasValue ? robuxprice.Value : DBNull.Value);
            cmd3.Parameters.AddWithValue("@creatorid",creatorid);
            cmd3.Parameters.AddWithValue("@createdat",DateTime.Now);
            cmd3.Parameters.AddWithValue("@updatedat",DateTime.Now);
            cmd3.Parameters.AddWithValue("@isforsale", isforSale);
            cmd3.Parameters.AddWithValue("@islimited", isLimited);
            cmd3.Parameters.AddWithValue("@islimitedunique",isLimitedUnique);
            cmd3.Parameters.AddWithValue("@assettype", assettype);
            if (isLimitedUnique && remaining.HasValue)
            {
                cmd3.Parameters.AddWithValue("@remaining", remaining.Value);
            } else
            {
                cmd3.Parameters.AddWithValue("@remaining", DBNull.Value);
            }
            cmd3.Parameters.AddWithValue("@creatortype", creatortype);
            cmd3.ExecuteNonQuery();
            tx.Commit();
            return AssetId;
        }
    }
}

/*
 * Serves asset files and creates asset records. AssetDelivery002 maps an optional Id to a PNG
 * under Content/Assets and returns its bytes, using 0.png when no Id is given. CreateAsset002
 * opens a transaction and takes an exclusive lock on the assets table. It then scans every row in
 * id order to pick the next id, inserts the new row with its price and limited-sale flags,
 * commits, and returns the id. GetAssetThumbnailImage002 builds a thumbnail path from the id
 * alone.
 */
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
            // Example: assetId 42 gives /Thumbs/Asset.ashx?assetId=42&width=256&height=256; the
            // size is always 256 by 256.
            return "/Thumbs/Asset.ashx?assetId=" + assetId + "&width=256&height=256";
        }

        private static async Task SaveAssetRender002(long assetId, string base64)
        {
            return;
        }

        [HttpGet("asset")]
        private IActionResult AssetDelivery002(long? Id, long? assetversionid, long? serverplaceid, long? version)
        {
            // This path is used when the request has no Id. The MIME type stays image/png whatever
            // the file holds.
            var filepath = "Content/Assets/0.png";
            var mimeType = "image/png";
            if (Id.HasValue)
            {
                // Example: Id 17 reads Content/Assets/17.png. The path is relative to the process
                // working directory.
                filepath = $"Content/Assets/{Id}.png";
            }
            // The whole file is read into memory. A missing file makes ReadAllBytes throw
            // FileNotFoundException, and nothing here catches it.
            byte[] imageArray = System.IO.File.ReadAllBytes(filepath);
            return File(imageArray, mimeType);
        }

        private static async Task<long> CreateAsset002(IFormFile file, string name, string description, int assettype, long creatorid, long? robuxprice, string creatortype, bool isforSale, bool isLimited, bool isLimitedUnique, int? remaining)
        {
            long AssetId = 500000001; // Some magic number offset to ensure no assetids collide with the catalog
            var conn = DatabaseFramework.connection;
            var tx = conn.BeginTransaction(); // no other creation reads the last id until this one is inserted
            // EXCLUSIVE mode conflicts with itself, so another creation running this line waits
            // until tx.Commit. It then sees the row inserted here before it scans.
            new NpgsqlCommand("LOCK TABLE assets IN EXCLUSIVE MODE;", conn).ExecuteNonQuery();
            string query = "SELECT * FROM assets ORDER BY id;";
            NpgsqlCommand selectCmd = new NpgsqlCommand(query, conn);
            var results = selectCmd.ExecuteReader();
            while (results.Read())
            {
                // Rows arrive in ascending id order, so the last row read is the largest id and
                // AssetId ends as that id plus one. Example: ids 7 and 9 give 10. The starting
                // value is kept only when the table has no rows.
                AssetId = long.Parse(results["id"].ToString()) + 1;
            }
            // The reader must be closed before the insert runs on the same connection, because
            // Npgsql allows one open reader per connection.
            results.Close();
            string insertQuery = "insert into assets (id,name,description,price,assettype,creatorid,createdat,updatedat,isforsale,islimited,islimitedunique,remaining,creatortype) VALUES (@id,@name,@description,@price,@assettype,@creatorid,@createdat,@updatedat,@isforsale,@islimited,@islimitedunique,@remaining,@creatortype);";
            NpgsqlCommand insertCmd = new NpgsqlCommand(insertQuery, conn);
            insertCmd.Parameters.AddWithValue("@id", AssetId);
            insertCmd.Parameters.AddWithValue("@name", name);
            insertCmd.Parameters.AddWithValue("@description",description);
            // A null price is stored as SQL NULL, not as zero.
            insertCmd.Parameters.AddWithValue("@price", robuxprice.HasValue ? robuxprice.Value : DBNull.Value);
            insertCmd.Parameters.AddWithValue("@creatorid",creatorid);
            // Both timestamps use the server's local time.
            insertCmd.Parameters.AddWithValue("@createdat",DateTime.Now);
            insertCmd.Parameters.AddWithValue("@updatedat",DateTime.Now);
            insertCmd.Parameters.AddWithValue("@isforsale", isforSale);
            insertCmd.Parameters.AddWithValue("@islimited", isLimited);
            insertCmd.Parameters.AddWithValue("@islimitedunique",isLimitedUnique);
            insertCmd.Parameters.AddWithValue("@assettype", assettype);
            // remaining is stored only for limited-unique items. Otherwise the column is NULL even
            // when a value was passed.
            if (isLimitedUnique && remaining.HasValue)
            {
                insertCmd.Parameters.AddWithValue("@remaining", remaining.Value);
            } else
            {
                insertCmd.Parameters.AddWithValue("@remaining", DBNull.Value);
            }
            insertCmd.Parameters.AddWithValue("@creatortype", creatortype);
            insertCmd.ExecuteNonQuery();
            // Commit ends the transaction and releases the table lock. An exception before this
            // line leaves nothing committed.
            tx.Commit();
            return AssetId;
        }
    }
}

using Dapper;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models.APIs;

public static partial class DatabaseConns
{
    public static partial class AssetData
    {
        // every place (assets of type Place), newest first
        public static async Task<IEnumerable<dynamic>> FetchData()
        {
            await using var conn = DatabaseFramework.connection;
            return await conn.QueryAsync("SELECT * FROM assets WHERE type = @type ORDER BY created DESC", new { type = (int)AssetType.Place });
        }
    }
}

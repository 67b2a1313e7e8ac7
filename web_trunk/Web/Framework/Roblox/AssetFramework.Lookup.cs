using Dapper;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Roblox;

public partial class AssetFramework
{
    // the asset types by id (asset/types)
    public static Dictionary<int, string> AssetTypes => Enum.GetValues<AssetTypeEnum>().ToDictionary(t => (int)t, t => t.ToString());

    // the stored file of the asset (Settings.AssetsPath/assets/<id>), or the blank placeholder when it has none
    private IActionResult AssetById(string id)
    {
        var path = Path.Combine(Settings.AssetsPath, "assets", id);
        if (!System.IO.File.Exists(path))
            return File(Convert.FromBase64String(Assets.ErrorPng), "image/png");

        using var conn = DatabaseFramework.connection;
        var contentType = conn.ExecuteScalar<string>("SELECT contenttype FROM assets WHERE id = @id", new { id = long.Parse(id) });
        return File(System.IO.File.ReadAllBytes(path), contentType ?? "application/octet-stream");
    }
}

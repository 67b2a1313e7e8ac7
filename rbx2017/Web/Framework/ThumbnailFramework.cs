/*
 * Serves thumbnail lookups under the site root. Each action opens a connection and selects
 * matching rows from the game or avatar thumbnail table through BasicSelect with a WhereBuilder
 * condition. It returns the rows in an object's data property.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

namespace rbx2017.Web.Framework;

[Route("/")]
public class ThumbnailFramework : ControllerBase
{
    #region RCCService Thumbnails
    [HttpGet("Thumbs/gameicon.ashx")]
    public ActionResult<object> ReturnGameIcon(long? placeId)
    {
        
        using var database = DatabaseFramework.connection;

        var queryResult = database.BasicSelect<Models.GameThumbnail>("*",CSharpSQL.WhereBuilder.Build(eval =>
        eval.condition("place_id", CSharpSQL.Enums.CompareMode.Equal, placeId)
        ));

        return new
        {
            data = queryResult
        };
    }

    [HttpGet("Thumbs/Avatar.ashx")]
    public ActionResult<object> ReturnAvatarThumbnailForClient(int? x, int? y, long? userId)
    {

        using var database = DatabaseFramework.connection;

        // Rows must match both userId and size, and size is compared with the x query value.
        var queryResult = database.BasicSelect<Models.AvatarThumbnail>("*", CSharpSQL.WhereBuilder.Build(eval =>
        eval.condition("userId", CSharpSQL.Enums.CompareMode.Equal, userId)
        .AND() 
        .condition("size", CSharpSQL.Enums.CompareMode.Equal, x)
        ));

        return new
        {
            data = queryResult
        };
    }

    #endregion

    #region Json Response
    [HttpGet("asset-thumbnail/json")]
    public ActionResult<object> ReturnJsonAssetThumbnailInfo(long? assetId)
    {
        // The async work runs on the thread pool and .Result blocks until it ends. A request
        // without assetId makes assetId.Value throw.
        return Task.Run(async () => {
            using var database = DatabaseFramework.connection;

            var metadata = await rbx2017.Services.AssetsService.GetAssetMetadataByIdFeature(new Models.AssetQuery { id = assetId.Value});

            // Asset thumbnails come from the same table as game icons, matched on place_id.
            var queryResult = database.BasicSelect<Models.GameThumbnail>("*", CSharpSQL.WhereBuilder.Build(eval =>
            eval.condition("place_id", CSharpSQL.Enums.CompareMode.Equal, assetId.Value)
            ));

            return new
            {
                data = queryResult
            };
        }).Result;
    }
    #endregion
}

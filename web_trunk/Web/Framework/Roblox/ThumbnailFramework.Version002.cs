/*
 * Thumbnail endpoints that return fixed or echoed JSON and URLs instead of generating images.
 */
using web_trunk.Objects;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using web_trunk.Enums;
using web_trunk.Pages.Scripts;
using web_trunk.Services;
using web_trunk.Services.Internal;
using web_trunk.Web.Services;

namespace web_trunk.Web.Framework.Roblox
{
    public partial class ThumbnailFramework
    {
        [HttpGet("Thumbs/gameicon.ashx")]
        private ActionResult<object> ReturnGameIcon002(long? placeId)
        {
            // Always the same icon asset with targetId 0, whatever placeId is given.
            return new JsonResult(new
            {
                data =
                new[]
                {
                    new
                    {
                        targetId = 0,
                        state = GameIconState.Completed.ToString(),
                        imageUrl = $"{Settings.BaseUrl}/asset/?id=7194603"
                    },
                },
                errors = new[]
                {
                    new
                    {
                        code = 0,
                        message = "Success",
                    },
                },
            });
        }

        [HttpGet("Thumbs/Avatar.ashx")]
        private IActionResult ReturnAvatarThumbnailForClient002(int? x, int? y, long userId)
        {
            // Returns the URL of the JSON thumbnail endpoint as plain text, whatever the size or
            // user id.
            return Content($"{Settings.BaseUrl}/game/Assetthumbnail-getjson");
        }

        [HttpGet("asset-thumbnail/json")]
        private ActionResult<object> ReturnJsonAssetThumbnailInfo002(long? assetId)
        {
            // Reports the asset as completed and final. A null assetId leaves the id empty in the
            // URL, e.g. {BaseUrl}/asset/?id=.
            return new JsonResult(new
            {
                targetId = 0,
                state = AssetThumbnailState.Completed.ToString(),
                imageUrl = $"{Settings.BaseUrl}/asset/?id={assetId}",
                final = true,
            });
        }
    }
}

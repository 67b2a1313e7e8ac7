using web_trunk.Objects;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using web_trunk.Enums;
using web_trunk.Pages.Scripts;
using web_trunk.Roblox;
using web_trunk.Services;
using web_trunk.Services.Internal;
using web_trunk.Sessions;
using web_trunk.Web.Services;

namespace web_trunk.Web.Framework.Roblox
{
    [Route("/")]
    public class ThumbnailFramework : ControllerBase
    {
        [HttpGet("Thumbs/gameicon.ashx")]
        public ActionResult<object> ReturnGameIcon(long? placeId)
        {
            return this.JSON(new
            {
                data =
                new[]
                {
                    new
                    {
                        targetId = 0,
                        state = GameIconState.Completed.ToString(),
                        imageUrl = $"{Configuration.BaseUrl}/asset/?id=7194603"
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
        public IActionResult ReturnAvatarThumbnailForClient(int? x, int? y, long userId)
        {
            return Content($"{Configuration.BaseUrl}/game/Assetthumbnail-getjson");
        }

        [HttpGet("asset-thumbnail/json")]
        public ActionResult<object> ReturnJsonAssetThumbnailInfo(long? assetId)
        {
            return this.JSON(new
            {
                targetId = 0,
                state = AssetThumbnailState.Completed.ToString(),
                imageUrl = $"{Configuration.BaseUrl}/asset/?id={assetId}",
                final = true,
            });
        }
    }
}

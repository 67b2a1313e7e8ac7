using Microsoft.AspNetCore.Mvc;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using web_trunk.Framework.Rendering;
using web_trunk.Web.Framework.Models;
using Rectangle = SixLabors.ImageSharp.Rectangle;

namespace web_trunk.Web.Framework.Roblox;

[Route("/")]
public partial class ThumbnailFramework : ControllerBase
{
    public static async Task<string> GetResizedImageFromBase64(string base64, int newX, int newY)
    {
        byte[] imageContent = Convert.FromBase64String(base64);
        using MemoryStream ms = new MemoryStream(imageContent);
        await using MemoryStream outputStream = new MemoryStream();
        
        Image image = Image.Load(ms);
        
        image.Mutate(x => x.Resize(newX, newY));
        image.Save(outputStream, new PngEncoder());
        return Convert.ToBase64String(outputStream.ToArray());
    }

    [Microsoft.AspNetCore.Mvc.HttpGet("Thumbs/gameicon.ashx")]
    public ActionResult<object> ReturnGameIcon(long? placeId)
    {
        if (placeId == null)
            return new NotFoundResult();
        
        var gameInfo = DbFunctions.FetchAssetInfo(placeId.Value);

        if (gameInfo == null)
            return new NotFoundResult();
        
        return File(Convert.FromBase64String(gameInfo.ImageUrl.Split(',')[1]), "image/webp");
    }

    [Microsoft.AspNetCore.Mvc.HttpGet("Thumbs/Avatar.ashx")]
    public IActionResult ReturnAvatarThumbnailForClient(int? x, int? y, long userId)
    {
        var userFaceUrl = DbFunctions.FetchUserDataValue(userId, "headshotImageUrl");

        if (userFaceUrl == null)
            return new NotFoundResult();
        
        return new RedirectResult(Settings.AssetsBucketUrl + userFaceUrl);
    }

    [Microsoft.AspNetCore.Mvc.HttpGet("thumbs/asset.ashx")]
    public IActionResult ReturnAssetThumbnailForClient(int? x, int? y, long assetid)
    {
        var assetInfo = DbFunctions.FetchAssetInfo(assetid);

        if (assetInfo == null)
            return new NotFoundResult();

        return new RedirectResult(
            $"{Settings.BaseUrl}/asset/?id={assetid}&width={x ?? 420}&height={y ?? 420}&aspect=false");
    }

    [Microsoft.AspNetCore.Mvc.HttpGet("asset-thumbnail/json")]
    public ActionResult<object> ReturnJsonAssetThumbnailInfo(long? assetId)
    {
        if (assetId == null)
            return new NotFoundResult();
        
        var assetInfo = DbFunctions.FetchAssetInfo(assetId.Value);

        if (assetInfo == null)
            return new NotFoundResult();

        return new
        {
            Url = $"/asset/?id={assetId}&width=420&height=420&aspect=false",
            Final = assetInfo.moderationStatus == 1,
            FinalLocationUrl =
                $"{Settings.BaseUrl}/asset/?id={assetId}&width=420&height=420&aspect=false",
            Completed = assetInfo.moderationStatus == 1,
            TargetId = assetId,
            State = assetInfo.moderationStatus switch
            {
                0 => "Reviewing",
                1 => "Completed",
                2 => "Blocked",
                _ => "Unknown"
            }
        };
    }

    [Microsoft.AspNetCore.Mvc.HttpGet("avatar-thumbnail-3d/json")]
    public ActionResult<object> Get3DBaseInfo(long userId)
    {
        return new
        {
            Url = DbFunctions.FetchUserDataValue(userId, "thumbnailImageUrl"),
            Final = true,
            State = "Completed"
        };
    }
}

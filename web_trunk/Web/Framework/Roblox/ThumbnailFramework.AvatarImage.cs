using Microsoft.AspNetCore.Mvc;

namespace web_trunk.Web.Framework.Roblox;

// the avatar images that the pages link as /avatar/<id>.png (AvatarFramework.GetUserAvatarImage, GetUserHeadshotImage):
// keys of the S3 bucket that holds them, where the browser is sent, as Thumbs/Avatar.ashx sends the client
public partial class ThumbnailFramework
{
    [HttpGet("avatar/{userId}.png")]
    public IActionResult ReturnAvatarImage(long userId) => Redirect($"{Settings.AssetsBucketUrl}/avatar/{userId}.png");
}

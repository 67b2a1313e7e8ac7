using web_trunk.Framework.Rendering;
using web_trunk.Pages.Models.APIs;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Services.Internal;

public static class UserService
{
    // the user whose live session the cookie is, or null
    public static UserData TakeUser(string cookie)
    {
        var userId = SessionHandler.GetUserIdFromSession(cookie);
        return userId == null ? null : DatabaseConns.GlobalUserInfo.FetchUserInfoFromDatabase(userId.Value);
    }

    // the hash (S3 ETag) of the user's saved avatar image, or null while the user has none
    public static string GetPlayerThumbnailHash(long userId)
        => AmazonS3.GetObjectMetadataAsync("assets", $"avatar/{userId}.png").Result?.ETag?.Trim('"');
}

using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Web.Framework.Website;

// a user's avatar image after a change: rendered by the RCC server and saved as the user's avatar and headshot
public static class UserAvatar
{
    public static async Task Render(long userId)
    {
        string username = UserFramework.GetUsernameByUserId(userId);
        string render = await SoapFramework.RequestPlayerRender("Headshot", userId, Settings.BaseUrl, 60, $"Render-{userId}-{Guid.NewGuid()}");

        if (string.IsNullOrEmpty(render) || !await AvatarFramework.SaveUserAvatarStatic(render, "Headshot", userId, username))
            return;

        DbFunctions.ChangeUserDataValue("thumbnailImageUrl", userId, _ => AvatarFramework.GetUserAvatarImage(userId));
        DbFunctions.ChangeUserDataValue("headshotImageUrl", userId, _ => AvatarFramework.GetUserHeadshotImage(userId));
    }
}

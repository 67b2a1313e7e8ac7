using web_trunk.Web.Framework.Website;

namespace web_trunk.Services.Internal;

public static class LoginController
{
    // the user whose session holds the authentication ticket; throws when none does
    public static long LoginWithToken(string token)
    {
        var userId = UserFramework.GetUserIdByTicket(token);
        if (userId == 0)
            throw new UnauthorizedAccessException("Invalid Token specified");
        return userId;
    }
}

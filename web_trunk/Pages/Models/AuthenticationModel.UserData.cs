using web_trunk.Framework.Rendering;
using web_trunk.Pages.Models.APIs;

namespace web_trunk.Pages.Models;

public enum UnifiedAuthType
{
    OnlyWebsite,
    OnlyLauncher
}

public class AuthReturn
{
    public bool IsRedirect { get; set; }
    public IActionResult ActionResult { get; set; }
}

public partial class AuthenticationModel
{
    public UserData userInfo { get; set; }

    // the logged-in user of the current request, or a redirect to the log-in page
    public async Task<AuthReturn> FetchUserData(UnifiedAuthType authType)
    {
        var cookie = new HttpContextAccessor().HttpContext?.Request.Cookies[SessionHandler.IdentityName];
        if (!Setup(cookie))
            return new AuthReturn { IsRedirect = true, ActionResult = new RedirectResult("/NewLogin") };

        userInfo = DatabaseConns.GlobalUserInfo.FetchUserInfoFromDatabase(userId);
        return new AuthReturn { IsRedirect = false };
    }
}

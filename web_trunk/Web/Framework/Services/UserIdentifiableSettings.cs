namespace web_trunk.Web.Framework.Services;

// names under which the website identifies a user to the browser
public static class UserIdentifiableSettings
{
    // the session cookie (sessions.key)
    public const string RobloxAuthCookieName = ".ROBLOSECURITY";
}

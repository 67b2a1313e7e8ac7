namespace web_trunk.Services.Internal;

public static class AuthenticationService
{
    // the name of the cookie that holds the session (sessions.key)
    public const string Roblosecurity = ".ROBLOSECURITY";
}

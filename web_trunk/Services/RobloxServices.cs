namespace web_trunk.Services;

// switches of the game-facing services
public static class RobloxServices
{
    // true: the Lua APIs answer with this site's fixed start-up data instead of refusing (501)
    public static bool DisableRobloxAPIs { get; set; }
}

// random strings of letters and digits
public static class Generators
{
    public static string GenerateString(int length)
        => System.Security.Cryptography.RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", length);
}

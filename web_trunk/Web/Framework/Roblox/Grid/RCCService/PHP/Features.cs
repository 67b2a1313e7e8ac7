namespace web_trunk.Web.Framework.Roblox.Grid.RCCService.PHP;

// what a game server is told when it starts a place of a universe
public static class Features
{
    public static Dictionary<string, object> LoadPrivateServerStartInfo(int universeId) => new()
    {
        { "gameAvatarType", "PlayerChoice" },
        { "allowCustomAnimations", "True" },
        { "universeAvatarCollisionType", "OuterBox" }
    };
}

public static class PHPFunctions
{
    // the client MD5 hashes allowed to join: none are registered on this site
    public static string[] GetAllowedHashesArray() => Array.Empty<string>();
}

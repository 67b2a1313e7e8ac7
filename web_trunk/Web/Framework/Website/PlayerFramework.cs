namespace web_trunk.Web.Framework.Website;

public static class PlayerFramework
{
    // the place the player's game server runs, while GameFramework has them in a game
    public static Task<ApiResponse<long>> GetServerForPlayer(long userId)
        => Task.FromResult<ApiResponse<long>>(null);
}

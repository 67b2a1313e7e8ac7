namespace web_trunk.Web.Framework.Website;

public static class PlayerFramework
{
    // the place the player's game server runs, while GameFramework has them in a game whose server is up;
    // unsuccessful when they are in none
    public static Task<ApiResponse<long>> GetServerForPlayer(long userId)
        => Task.FromResult(GameFramework.CurrentPlayersInGame.TryGetValue(userId, out var placeId)
                           && GameFramework.CurrentPlaceIdsInUse.ContainsKey(placeId)
            ? new ApiResponse<long>(placeId)
            : new ApiResponse<long>(0, false));
}

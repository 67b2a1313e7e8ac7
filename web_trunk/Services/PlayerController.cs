using web_trunk.Web.Services;

namespace web_trunk.Services;

public static class PlayerController
{
    public static bool IsInGroup(long groupId, uint playerId) => GameRelationService.IsInGroup(playerId, groupId).Result;
}

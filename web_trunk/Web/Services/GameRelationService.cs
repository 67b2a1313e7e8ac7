using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Services;

// how two players, or a player and a group, are related, for the game's social requests
public static class GameRelationService
{
    public static Task<bool> AreFriends(long userId, long otherUserId) => FriendFramework.IsFriendsWithUser(userId, otherUserId);

    // this site has no groups: nobody is in one
    public static Task<bool> IsInGroup(long userId, long groupId) => Task.FromResult(false);
}

// a player's role in a group: this site has no groups, so everyone is a guest (rank 0)
public class GroupsService
{
    public class GroupRole
    {
        public int Rank { get; set; }
    }

    public Task<GroupRole> GetRoleForUser(long userId) => Task.FromResult(new GroupRole { Rank = 0 });
}

public class GroupResponse
{
    public bool Success { get; set; }
    public string Role { get; set; }
    public int Rank { get; set; }
}

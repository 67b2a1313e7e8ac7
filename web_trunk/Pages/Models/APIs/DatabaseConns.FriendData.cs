using Dapper;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models.APIs;

public static partial class DatabaseConns
{
    // friendships as FriendFramework keeps them (user_friend, user_friend_request)
    public static class FriendData
    {
        public static Task<bool> IsCurrentlyFriends(long userId, long otherUserId)
            => FriendFramework.IsFriendsWithUser(userId, otherUserId);

        public static async Task<long> FetchFriendCountFromDatabase(long userId)
            => await FriendFramework.GetUserFriendCount(userId);

        // whether senderId has a pending friend request to recipientId
        public static Task<bool> CheckFriendRequestSent(long senderId, long recipientId)
            => FriendFramework.IsFriendRequestPending(senderId, recipientId);

        // whether api/friends/sendfriendrequest would take a request from senderId to recipientId
        public static async Task<bool> CheckIfCanSendFriendRequest(long senderId, long recipientId)
            => senderId != recipientId
                && !await FriendFramework.IsFriendsWithUser(senderId, recipientId)
                && !await FriendFramework.IsUserAtMaxFriends(senderId)
                && !await FriendFramework.IsFriendRequestPending(senderId, recipientId)
                && !await FriendFramework.IsReceivingFriendRequest(senderId, recipientId);

        public static Task<List<long>> FetchNewest9FriendsFromDatabase(long userId)
            => Task.FromResult(FriendFramework.GetNewest9Friends(userId));

        // the place userId plays in now, or null
        public static Task<long?> IsUserInGame(long userId, long viewerId)
        {
            long placeId = GameFramework.GetUserPlaceId(userId);
            return Task.FromResult<long?>(placeId == 0 ? null : placeId);
        }
    }

    // presence: users.lastonline, which OnlineMiddleware stamps
    public static class WebSocketService
    {
        public static Task<bool> IsUserOnline(long userId) => UserFramework.IsOnline(userId);
    }

    public static class PersonalMessages
    {
        // the messages to userId not read yet
        public static long FetchNewCountFromDatabase(long userId)
        {
            using var conn = DatabaseFramework.connection;
            return conn.ExecuteScalar<long>(
                "SELECT COUNT(*) FROM personal_messages WHERE recipient_id = @userId AND NOT is_read",
                new { userId });
        }
    }

    public static partial class AssetData
    {
        // the asset's row (dynamic, columns by name), or null
        public static dynamic FetchAssetInfoFromDatabase(long assetId)
        {
            using var conn = DatabaseFramework.connection;
            return conn.QueryFirstOrDefault("SELECT * FROM assets WHERE id = @assetId", new { assetId });
        }
    }
}

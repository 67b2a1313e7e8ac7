/*
 * Implements sending, accepting and removing friend requests and friendships, plus the friend and
 * user search listings. Each user has one friends row holding three bigint arrays: userFriends,
 * friendRequestsInbound and friendRequestsOutbound. A stored value is a user id shifted up by one,
 * so user 7 is stored as 8, and zero marks a free slot. Sending writes the recipient into the
 * sender's outbound array and the sender into the recipient's inbound array. Accepting checks that
 * this pair sits in slot 1 of both arrays, clears the pair, and adds each user to the other's
 * userFriends. The static helpers read one row by userId and decode or count its arrays through
 * UserFramework.UnpackFriendColumn.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;

namespace web_trunk.Web.Framework.Website;

public partial class FriendFramework
{
    /// <summary>
    /// Records a request from the cookie user to recipientUserId in both users' rows, creating the
    /// rows first when the lookups find nothing. long.Parse throws on a missing or non-numeric
    /// recipientUserId before any check runs.
    /// </summary>
    [HttpPost("api/friends/sendfriendrequest")]
    private async Task<object> SendFriendRequest004()
    {
        dynamic bodyObject = await RequestFramework.ParseBodyAsJson(Request);
        long myUserId = await RequestFramework.GetAuthenticatedUserIdFromCookies(Request);
        long recipientId = long.Parse((string)bodyObject["recipientUserId"]);

        // Any one of the four conditions gives 400: a request already out to the recipient, one
        // already coming from them, an existing friendship, or the sender being at the friend cap.
        if (
            await IsFriendRequestPending(myUserId, recipientId)
            || await IsReceivingFriendRequest(myUserId, recipientId)
            || await IsFriendsWithUser(myUserId, recipientId)
            || await IsUserAtMaxFriends(myUserId)
        )
        {
            Response.StatusCode = 400;
            return new { status = "Unable to send friend request" };
        }
        // find outgoing cell
        var reader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", myUserId);
                return cmd;
            }
        );
        // outgoingId is only compared with zero later. It stays 0 when the sender has no row, and
        // the empty catch keeps its last value if reading or indexing the first slot throws.
        long outgoingId = 0;
        while (reader.Read())
        {
            try
            {
                outgoingId = UserFramework.UnpackFriendColumn(
                    (long[])reader["friendRequestsOutbound"]
                )[0];
            }
            catch { }
        }
        reader.Close();

        // find inbound cell
        var inboundReader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", recipientId);
                return cmd;
            }
        );
        // As with outgoingId, inboundId is only compared with zero, as a sign that the recipient
        // already has a row.
        long inboundId = 0;
        while (inboundReader.Read())
        {
            try
            {
                var ids = UserFramework.UnpackFriendColumn(
                    (long[])inboundReader["friendRequestsInbound"]
                );
                if (ids.Count > 0)
                    inboundId = ids[0];
            }
            catch { }
        }
        inboundReader.Close();

        // When the first inbound slot gave nothing, this looks for the recipient's row with a zero
        // in slot 1 and records its userId, so an existing but empty row still counts. PostgreSQL
        // arrays start at 1. Rows for both users are inserted below only when outgoingId and
        // inboundId are both still 0.
        if (inboundId == 0)
        {
            var emptyInboundReader = await GenericFramework.RetryReaderAsync(
                "SELECT * FROM friends WHERE userId = @userId AND friendRequestsInbound[1] = 0 LIMIT 1",
                (e) => { e.Parameters.AddWithValue("userId", recipientId); return e; }
            );
            while (emptyInboundReader.Read())
            {
                try
                {
                    inboundId = (long)emptyInboundReader["userId"];
                }
                catch { }
            }
        }

        // if we can insert a friend request... do that
        if (outgoingId == 0 && inboundId == 0)
        {
            // insert friend row...
            await InsertFriendRowForUserId(myUserId);
            await InsertFriendRowForUserId(recipientId);
            await Task.Delay(10);
        }
        // Makes up to 99 attempts, and the first call that does not throw ends the loop. If every
        // attempt throws, the method carries on without raising an error.
        for (int i = 99; i > 0; --i)
        {
            try
            {
                await GenericFramework.Update(
                    "UPDATE friends SET friendRequestsOutbound[COALESCE(array_position(friendRequestsOutbound, 0::bigint), cardinality(friendRequestsOutbound) + 1)] = @friendId WHERE userId = @userId",
                    (conn) =>
                    {
                        var cmd = new NpgsqlCommand(
                            "UPDATE friends SET friendRequestsOutbound[COALESCE(array_position(friendRequestsOutbound, 0::bigint), cardinality(friendRequestsOutbound) + 1)] = @friendId WHERE userId = @userId"
                        );
                        cmd.Parameters.AddWithValue("userId", myUserId);
                        // this goes into the first empty slot (a zero), else after the last
                        cmd.Parameters.AddWithValue("i", i);
                        cmd.Parameters.AddWithValue("friendId", recipientId + 1);
                        cmd.Connection = conn;
                        return cmd;
                    }
                );
                break;
            }
            catch
            {
                // try again if this fails...
            }
        }

        for (int i = 99; i > 0; --i)
        {
            try
            {
                // The slot is the first zero, else one past the end. For {8,0,5}, array_position
                // gives 2 and slot 2 is overwritten. For {8,5} it is null, cardinality gives 2,
                // and the value goes into slot 3, which grows the array.
                await GenericFramework.Update(
                    "UPDATE friends SET friendRequestsInbound[COALESCE(array_position(friendRequestsInbound, 0::bigint), cardinality(friendRequestsInbound) + 1)] = @friendId WHERE userId = @userId",
                    (conn) =>
                    {
                        var cmd = new NpgsqlCommand(
                            "UPDATE friends SET friendRequestsInbound[COALESCE(array_position(friendRequestsInbound, 0::bigint), cardinality(friendRequestsInbound) + 1)] = @friendId WHERE userId = @userId",
                            conn
                        );
                        cmd.Parameters.AddWithValue("userId", recipientId);
                        cmd.Parameters.AddWithValue("i", i);
                        // ids are stored shifted by one, since zero marks an empty slot
                        cmd.Parameters.AddWithValue("friendId", myUserId + 1);
                        return cmd;
                    }
                );
                break;
            }
            catch
            {
                // try again if this fails...
            }
        }

        // A null status is the success reply, and the HTTP status is left at its default.
        return new { status = (string)null };
    }

    /// <summary>
    /// Turns a request from recipientUserId to the cookie user into a friendship. The caps are
    /// checked before the request itself, so a user at FriendCap gets 401 even when no request
    /// exists.
    /// </summary>
    [HttpPost("api/friends/acceptfriendrequest")]
    private async Task<object> AcceptFriendRequest004()
    {
        dynamic bodyObject = await RequestFramework.ParseBodyAsJson(Request);
        long myUserId = await RequestFramework.GetAuthenticatedUserIdFromCookies(Request);
        long recipientId = long.Parse((string)bodyObject["recipientUserId"]);

        // remove outbound/inbound friend requests from other place... step 1...
        // add as friend on my end, step 2

        long otherOutgoingId = 0;
        // Only slot 1 of each request array is read, so a request held in a later slot cannot be
        // accepted by the check below.
        var reader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", recipientId);
                return cmd;
            }
        );
        while (reader.Read())
        {
            otherOutgoingId = UserFramework.UnpackFriendColumn(
                (long[])reader["friendRequestsOutbound"]
            )[0];
        }

        long inboundId = 0;
        var inboundReader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", myUserId);
                return cmd;
            }
        );
        while (inboundReader.Read())
        {
            inboundId = UserFramework.UnpackFriendColumn(
                (long[])inboundReader["friendRequestsInbound"]
            )[0];
        }

        // Both friend counts keep only values above zero, so free slots are not counted.
        long myFriendsCount = 0;
        var myFriendsReader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", myUserId);
                return cmd;
            }
        );
        while (myFriendsReader.Read())
        {
            myFriendsCount = UserFramework
                .UnpackFriendColumn((long[])myFriendsReader["userFriends"])
                .Where((x) => x > 0)
                .Count();
        }
        if (myFriendsCount >= FriendCap)
        {
            Response.StatusCode = 401;
            return new { status = "Cannot accept friend request: you have too many friends." };
        }

        long otherFriendsCount = 0;
        var otherFriendsReader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", recipientId);
                return cmd;
            }
        );
        while (otherFriendsReader.Read())
        {
            otherFriendsCount = UserFramework
                .UnpackFriendColumn((long[])otherFriendsReader["userFriends"])
                .Where((x) => x > 0)
                .Count();
        }
        if (otherFriendsCount >= FriendCap)
        {
            Response.StatusCode = 401;
            return new { status = "Cannot accept friend request: they have too many friends." };
        }

        // User 7 sends to user 12, so user 7's outbound slot 1 holds 13 and user 12's inbound slot
        // 1 holds 8. When user 12 accepts with recipientUserId 7, otherOutgoingId 13 equals 12 + 1
        // and inboundId 8 equals 7 + 1, so the check passes.
        if (otherOutgoingId != myUserId + 1 || inboundId != recipientId + 1)
        {
            Response.StatusCode = 400;
            return new { status = "No friend request to accept." };
        }
        // remove friend request

        await GenericFramework.Update(
            "UPDATE friends SET friendRequestsInbound[1] = 0 WHERE userId = @userId",
            (conn) =>
            {
                // Clearing only slot 1 is enough because the check above proved the request sits
                // in slot 1 on both sides. The zero then frees that slot for the next request.
                var cmd = new NpgsqlCommand(
                    "UPDATE friends SET friendRequestsInbound[1] = 0 WHERE userId = @userId"
                );
                cmd.Parameters.AddWithValue("userId", myUserId);
                cmd.Connection = conn;
                return cmd;
            }
        );

        await GenericFramework.Update(
            "UPDATE friends SET friendRequestsOutbound[1] = 0 WHERE userId = @userId",
            (conn) =>
            {
                var cmd = new NpgsqlCommand(
                    "UPDATE friends SET friendRequestsOutbound[1] = 0 WHERE userId = @userId"
                );
                cmd.Parameters.AddWithValue("userId", recipientId);
                cmd.Connection = conn;
                return cmd;
            }
        );

        // finally, insert as friend
        for (int i = 99; i > 0; --i)
        {
            try
            {
                // Uses the same pattern as sending: up to 99 attempts, stopping at the first that
                // does not throw. The value goes into the first zero slot of userFriends, else
                // after the end.
                await GenericFramework.Update(
                    "UPDATE friends SET userFriends[COALESCE(array_position(userFriends, 0::bigint), cardinality(userFriends) + 1)] = @friendId WHERE userId = @userId",
                    (conn) =>
                    {
                        var cmd = new NpgsqlCommand(
                            "UPDATE friends SET userFriends[COALESCE(array_position(userFriends, 0::bigint), cardinality(userFriends) + 1)] = @friendId WHERE userId = @userId",
                            conn
                        );
                        cmd.Parameters.AddWithValue("userId", myUserId);
                        cmd.Parameters.AddWithValue("i", i);
                        cmd.Parameters.AddWithValue("friendId", recipientId + 1);
                        return cmd;
                    }
                );
                break;
            }
            catch
            {
                // try again
            }
        }

        // This mirror write puts the cookie user into the recipient's userFriends as a separate
        // statement with its own retries.
        for (int i = 99; i > 0; --i)
        {
            try
            {
                await GenericFramework.Update(
                    "UPDATE friends SET userFriends[COALESCE(array_position(userFriends, 0::bigint), cardinality(userFriends) + 1)] = @friendId WHERE userId = @userId",
                    (conn) =>
                    {
                        var cmd = new NpgsqlCommand(
                            "UPDATE friends SET userFriends[COALESCE(array_position(userFriends, 0::bigint), cardinality(userFriends) + 1)] = @friendId WHERE userId = @userId",
                            conn
                        );
                        cmd.Parameters.AddWithValue("userId", recipientId);
                        cmd.Parameters.AddWithValue("i", i);
                        cmd.Parameters.AddWithValue("friendId", myUserId + 1);
                        return cmd;
                    }
                );
                break;
            }
            catch
            {
                // try again
            }
        }

        return new { status = (string)null };
    }

    /// <summary>
    /// Removes the friendship in both directions without checking that it exists. array_replace
    /// turns every copy of the shifted id into 0, so {8,13,8} with id 8 becomes {0,13,0}. Later
    /// inserts reuse those zero slots.
    /// </summary>
    [HttpPost("api/friends/removefriend")]
    private async Task<object> RemoveFriend004()
    {
        long myUserId = await RequestFramework.GetAuthenticatedUserIdFromCookies(Request);
        dynamic bodyObject = await RequestFramework.ParseBodyAsJson(Request);
        long recipientId = long.Parse((string)bodyObject["recipientUserId"]);

        await GenericFramework.Update(
            "UPDATE friends SET userFriends = array_replace(userFriends, @id, 0::bigint) WHERE userId = @userId",
            (conn) =>
            {
                var cmd = new NpgsqlCommand(
                    "UPDATE friends SET userFriends = array_replace(userFriends, @id, 0::bigint) WHERE userId = @userId",
                    conn
                );
                cmd.Parameters.AddWithValue("userId", myUserId);
                cmd.Parameters.AddWithValue("id", recipientId + 1);
                return cmd;
            }
        );

        await GenericFramework.Update(
            "UPDATE friends SET userFriends = array_replace(userFriends, @id, 0::bigint) WHERE userId = @userId",
            (conn) =>
            {
                var cmd = new NpgsqlCommand(
                    "UPDATE friends SET userFriends = array_replace(userFriends, @id, 0::bigint) WHERE userId = @userId",
                    conn
                );
                cmd.Parameters.AddWithValue("userId", recipientId);
                cmd.Parameters.AddWithValue("id", myUserId + 1);
                return cmd;
            }
        );

        return new { status = (string)null };
    }

    /// <summary>
    /// currentPage counts from 0 while GetUserFriendsByPage counts from 1, hence the + 1, so
    /// currentPage 0 with pageSize 20 skips nothing. Results equal to RequestFramework.EmptyUser
    /// are dropped. hasNextPage compares the remaining count with 20 whatever pageSize is.
    /// </summary>
    [HttpGet("users/friends/list-json")]
    private async Task<object> ListJsonFriends004(
        int currentPage,
        string friendsType,
        int imgHeight,
        int imgWidth,
        int pageSize,
        long userId
    )
    {
        var friends = await GetUserFriendsByPage(userId, currentPage + 1, pageSize);
        var friendUsers = (await UserFramework.NewFriendsForUserFromManyIds(friends)).Where(
            (x) => x != RequestFramework.EmptyUser
        );
        return new { friends = friendUsers.ToList(), hasNextPage = friendUsers.Count() >= 20 };
    }

    /// <summary>
    /// Builds one avatar entry per requested id, in input order, each pointing at the site's 100 by
    /// 100 avatar thumbnail URL.
    /// </summary>
    [HttpGet("search/users/avatar")]
    private object UserAvatarSearch004(bool isHeadshot, [FromQuery] IEnumerable<long> userIds)
    {
        return userIds.Select(
            (x) =>
                new
                {
                    AvatarUrl = $"{Settings.BaseUrl}/Thumbs/Avatar.ashx?x=100&y=100&userId={x}",
                    AvatarState = "Complete",
                    TargetId = x,
                }
        );
    }

    /// <summary>
    /// Matches usernames with a LIKE pattern, doubling single quotes as in the catalog search, and
    /// asks for 20 rows with startIndex as the last argument. Null rows are skipped. UserName is
    /// the subdomain of userProfileUrl, and FullName and Description both carry statusText.
    /// </summary>
    [HttpGet("search/users/results")]
    private async Task<object> UserResults004(string keyword, int maxRows, int startIndex)
    {
        return new
        {
            UserSearchResults = (
                await GenericFramework.ReturnSortedDataFromDatabase(
                    "SELECT * FROM users",
                    $"AND username LIKE '%{keyword?.Replace("'", "''")}%'",
                    "userId",
                    20,
                    startIndex
                )
            )
                .Cast<dynamic?>()
                .Where((x) => x != null)
                .Select(
                    (x) =>
                        new
                        {
                            UserName = RequestFramework.GetSubDomain(x["userProfileUrl"]),
                            UserId = x["userId"],
                            FullName = x["statusText"],
                            Description = x["statusText"],
                        }
                )
                .ToList(),
        };
    }

    [HttpGet("search/users/metadata")]
    private object SearchMetaData004(string keyword)
    {
        return new { Keyword = keyword, IsUserItemsFeatureEnabled = true };
    }

    /// <summary>
    /// Blocks on the cookie lookup with .Result, then redirects to the friends page path for that
    /// user id.
    /// </summary>
    [HttpGet("users/friends")]
    private RedirectResult RedirectUsersNoIdFriends004()
    {
        var userId = RequestFramework.GetAuthenticatedUserIdFromCookies(Request).Result;
        return Redirect($"/users/{(userId != null ? userId.ToString() : "")}/friends");
    }

    /// <summary>
    /// True when any outbound value of userId, minus one, equals recipientId. An empty slot decodes
    /// to -1, and a missing row gives false.
    /// </summary>
    private static async Task<bool> IsFriendRequestPending004(long userId, long recipientId)
    {
        var reader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", userId);
                return cmd;
            }
        );
        while (reader.Read())
        {
            var ids = UserFramework
                .UnpackFriendColumn((long[])reader["friendRequestsOutbound"])
                .ToList();
            foreach (var id in ids)
            {
                if (id - 1 == recipientId)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Searches the inbound array of userIdRecieving for senderId. Sending calls it with the sender
    /// first, so it catches a request already made in the opposite direction.
    /// </summary>
    private static async Task<bool> IsReceivingFriendRequest004(long userIdRecieving, long senderId)
    {
        var reader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", userIdRecieving);
                return cmd;
            }
        );
        while (reader.Read())
        {
            var ids = UserFramework
                .UnpackFriendColumn((long[])reader["friendRequestsInbound"])
                .ToList();
            foreach (var id in ids)
            {
                if (id - 1 == senderId)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Creates a row whose three arrays each hold one zero, a single free slot that the COALESCE
    /// updates fill first.
    /// </summary>
    private static async Task InsertFriendRowForUserId004(long userId)
    {
        await GenericFramework.Insert(
            "INSERT INTO friends (userId, userFriends, friendRequestsInbound, friendRequestsOutbound) VALUES (@userId, ARRAY[0],ARRAY[0],ARRAY[0])",
            (conn) =>
            {
                var cmd = new NpgsqlCommand(
                    "INSERT INTO friends (userId, userFriends, friendRequestsInbound, friendRequestsOutbound) VALUES (@userId, ARRAY[0],ARRAY[0],ARRAY[0])",
                    conn
                );
                cmd.Parameters.AddWithValue("userId", userId);
                return cmd;
            }
        );
    }

    /// <summary>
    /// Uses the same minus-one decoding as IsFriendRequestPending004, applied to userFriends.
    /// </summary>
    private static async Task<bool> IsFriendsWithUser004(long userId, long targetId)
    {
        var reader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", userId);
                return cmd;
            }
        );
        while (reader.Read())
        {
            var ids = UserFramework.UnpackFriendColumn((long[])reader["userFriends"]).ToList();
            foreach (var id in ids)
            {
                if (id - 1 == targetId)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts only values above zero, so free slots are not friends, and a user without a row has
    /// 0.
    /// </summary>
    private static async Task<int> GetUserFriendCount004(long userId)
    {
        var reader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", userId);
                return cmd;
            }
        );
        while (reader.Read())
        {
            return UserFramework
                .UnpackFriendColumn((long[])reader["userFriends"])
                .Where((x) => x > 0)
                .Count();
        }
        return 0;
    }

    /// <summary>
    /// Applies the same nonzero count to the inbound request array.
    /// </summary>
    private static async Task<long> GetUserFriendRequestCount004(long userId)
    {
        var reader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", userId);
                return cmd;
            }
        );
        while (reader.Read())
        {
            return UserFramework
                .UnpackFriendColumn((long[])reader["friendRequestsInbound"])
                .Where((x) => x > 0)
                .Count();
        }
        return 0;
    }

    /// <summary>
    /// Returns the unpacked userFriends values with no minus-one shift or zero filter of its own. A
    /// missing row gives an empty array.
    /// </summary>
    private static async Task<long[]> GetUserFriends004(long userId)
    {
        var reader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", userId);
                return cmd;
            }
        );
        var friends = new List<long>();
        while (reader.Read())
        {
            friends.AddRange(UserFramework.UnpackFriendColumn((long[])reader["userFriends"]));
        }
        return friends.ToArray();
    }

    /// <summary>
    /// Page numbers start at 1. With 45 values and limit 20, page 3 gives index 40 and returns the
    /// last 5. Page 4 gives index 60, past the end, and page 0 gives -20; both return an empty
    /// array. Zero slots are not skipped, so they take up room on a page.
    /// </summary>
    private static async Task<long[]> GetUserFriendsByPage004(long userId, int pageNumber, int limit)
    {
        var reader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", userId);
                return cmd;
            }
        );
        var friends = new List<long>();
        while (reader.Read())
        {
            var ids = UserFramework.UnpackFriendColumn((long[])reader["userFriends"]);
            var index = (pageNumber - 1) * limit;
            if (ids.Count > index && index >= 0)
            {
                return ids.Skip((pageNumber - 1) * limit).Take(limit).ToArray();
            }
        }
        return friends.ToArray();
    }

    /// <summary>
    /// Uses the same paging rule as GetUserFriendsByPage004, over the inbound request array.
    /// </summary>
    private static async Task<IEnumerable<long>> GetUserFriendRequestsByPage004(
        long userId,
        int pageNumber,
        int limit
    )
    {
        var reader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", userId);
                return cmd;
            }
        );
        var friends = new List<long>();
        while (reader.Read())
        {
            var ids = UserFramework.UnpackFriendColumn((long[])reader["friendRequestsInbound"]);
            var index = (pageNumber - 1) * limit;
            if (ids.Count > index && index >= 0)
            {
                return ids.Skip(index).Take(limit).ToArray();
            }
        }
        return friends.ToArray();
    }

    /// <summary>
    /// Returns nine copies of 1 whatever userId is.
    /// </summary>
    private static List<long> GetNewest9Friends004(long userId)
    {
        return new List<long>() { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
    }

    /// <summary>
    /// True when the number of nonzero friend values reaches FriendFramework.FriendCap. A missing
    /// row, or any exception while reading, gives false, so such a user is not treated as full.
    /// </summary>
    private static async Task<bool> IsUserAtMaxFriends004(long userId)
    {
        var reader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM friends WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", userId);
                return cmd;
            }
        );
        while (reader.Read())
        {
            try
            {
                return UserFramework
                    .UnpackFriendColumn((long[])reader["userFriends"])
                    .Where((x) => x > 0)
                    .Count() >= FriendFramework.FriendCap;
            }
            catch (Exception)
            {
                return false;
            }
        }
        return false;
    }
}

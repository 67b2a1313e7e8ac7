/*
 * Manages friend links in the Friend table. Each row points from UserID to TargetID, and IsFriend
 * tells an accepted friendship apart from a pending request sent by UserID. Each POST handler
 * checks the first claim, reads senderId and recipientId from the form, and requires the sender to
 * be the authenticated user. It then changes Friend rows and keeps the Users counters
 * FriendSendRequestCount, FriendReceiveRequestCount and FriendCount in step with those rows. The
 * GET handlers return paged friend lists, avatar image links and username search results as JSON.
 * The static helpers test for requests or friendships and count or list friend ids, each taking
 * DatabaseFramework.connection into a using declaration.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data.Common;
using Npgsql;
using System.Security.Cryptography;
using RobloxWebBlox.Web.Framework;
namespace web_trunk.Web.Framework.Website
{
    public partial class FriendFramework
    {

        /// <summary>
        /// Deletes pending rows between the two users in both directions. Accepted rows survive
        /// because of the IsFriend = FALSE filter. This handler leaves the request counters in
        /// Users as they are, unlike RemoveFriend003.
        /// </summary>
        [HttpPost("api/friends/declineallfriendrequests")]
        private async Task<object> DeclineAllFriendRequests003()
        {
            // Only a first claim whose value equals "authorized", ignoring case, gets through.
            // With no claims the ?. chain yields null, which is not true, so the caller gets
            // success=false instead of an exception.
            if (HttpContext.User.Claims.FirstOrDefault()?.Value.Equals("authorized", StringComparison.OrdinalIgnoreCase) != true) return Json(new { success = false });
            using var database = DatabaseFramework.connection;
            HttpContext.Request.Form.TryGetValue("recipientId", out var recipientIdString);
            // TryParse leaves the id at 0 when the form field is missing or not a number, so such
            // a value reaches the checks below as 0.
            long.TryParse(recipientIdString, out var recipientId);
            HttpContext.Request.Form.TryGetValue("senderId", out var senderIdString);
            long.TryParse(senderIdString, out var senderId);
            // The authenticated id comes from the Name of the first claim's Subject identity.
            // long.Parse throws if that name is not numeric.
            long authUserId = long.Parse(HttpContext.User.Claims.FirstOrDefault().Subject.Name);

            // These checks sit outside the try block, so their exceptions leave the action instead
            // of becoming success=false JSON.
            if (senderId != authUserId) throw new InvalidOperationException("Sender id is not equal to auth user id");
            // Only ids above Settings.MaxId are rejected. Zero and negative values pass this
            // check.
            if (recipientId > Settings.MaxId) throw new ArgumentException("recipientId is not valid");
            if (senderId > Settings.MaxId) throw new ArgumentException("senderId is not valid");
            try
            {
                // Example: with senderId 5 and recipientId 8, rows (5,8) and (8,5) are deleted
                // when they are still pending.
                using var command = new NpgsqlCommand("DELETE FROM Friend WHERE ((UserID = @senderId AND TargetID = @recipientId) OR (UserID = @recipientId AND TargetID = @senderId)) AND IsFriend = FALSE", database);
                command.Parameters.AddWithValue("senderId", senderId);
                command.Parameters.AddWithValue("recipientId", recipientId);
                await command.ExecuteNonQueryAsync();
                return Json(new { success = true });
            }
            catch (Exception ex)
            {
                // Any database error is written to the console and reported to the client as
                // success=false.
                Console.WriteLine(ex);
                return Json(new { success = false });
            }
        }

        /// <summary>
        /// Writes one pending row from sender to recipient and raises the matching counters. It
        /// also answers success=true without writing anything when the sender is already in
        /// currentIdsSendingRequest or either lookup finds an existing request.
        /// </summary>
        [HttpPost("api/friends/sendfriendrequest")]
        private async Task<object> SendFriendRequest003()
        {
            if (HttpContext.User.Claims.FirstOrDefault()?.Value.Equals("authorized", StringComparison.OrdinalIgnoreCase) != true) return Json(new { success = false });
            using var database = DatabaseFramework.connection;
            HttpContext.Request.Form.TryGetValue("recipientId", out var recipientIdString);
            long.TryParse(recipientIdString, out var recipientId);
            HttpContext.Request.Form.TryGetValue("senderId", out var senderIdString);
            long.TryParse(senderIdString, out var senderId);
            long authUserId = long.Parse(HttpContext.User.Claims.FirstOrDefault().Subject.Name);

            if (senderId != authUserId) throw new InvalidOperationException("Sender id is not equal to auth user id");
            if (recipientId > Settings.MaxId) throw new ArgumentException("recipientId is not valid");
            if (senderId > Settings.MaxId) throw new ArgumentException("senderId is not valid");

            try
            {
                // currentIdsSendingRequest is shared between requests. A sender id already present
                // ends the call here with success=true and no database write.
                if (currentIdsSendingRequest.Contains(senderId)) return Json(new { success = true });

                var receiving = await FriendFramework.IsReceivingFriendRequest(recipientId, senderId);
                var pending = await FriendFramework.IsFriendRequestPending(senderId, recipientId);
                // An existing request in either lookup returns success=true, so a repeated request
                // adds neither a second row nor extra counts.
                if (receiving || pending) return Json(new { success = true });

                // The sender is recorded before the insert, so a parallel call from the same
                // sender stops at the membership check above.
                currentIdsSendingRequest.Add(senderId);
                // UserID is the sender and TargetID the recipient. AcceptFriendRequest003 later
                // looks for exactly this orientation.
                await using var command = new NpgsqlCommand("INSERT INTO Friend (UserID, TargetID, IsFriend) VALUES (@userId, @targetId, FALSE)", database);
                command.Parameters.AddWithValue("userId", senderId);
                command.Parameters.AddWithValue("targetId", recipientId);
                await command.ExecuteNonQueryAsync();

                // The sender's send counter and then the recipient's receive counter each rise by
                // one. Accepting or removing the request takes them back down.
                await using var command2 = new NpgsqlCommand("UPDATE Users SET FriendSendRequestCount = FriendSendRequestCount + 1 WHERE ID = @userId", database);
                command2.Parameters.AddWithValue("userId", senderId);
                await command2.ExecuteNonQueryAsync();

                await using var command3 = new NpgsqlCommand("UPDATE Users SET FriendReceiveRequestCount = FriendReceiveRequestCount + 1 WHERE ID = @userId", database);
                command3.Parameters.AddWithValue("userId", recipientId);
                await command3.ExecuteNonQueryAsync();
                return Json(new { success = true });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return Json(new { success = false });
            }
        }

        /// <summary>
        /// In this handler senderId is the accepting, authenticated user and recipientId is whoever
        /// sent the request, because the UPDATE matches UserID = recipientId and TargetID =
        /// senderId. Example: user 8 sent a request, giving row (8,5,FALSE). User 5 posts
        /// senderId=5 and recipientId=8, and the row becomes (8,5,TRUE).
        /// </summary>
        [HttpPost("api/friends/acceptfriendrequest")]
        private async Task<object> AcceptFriendRequest003()
        {
            if (HttpContext.User.Claims.FirstOrDefault()?.Value.Equals("authorized", StringComparison.OrdinalIgnoreCase) != true) return Json(new { success = false });
            using var database = DatabaseFramework.connection;
            HttpContext.Request.Form.TryGetValue("recipientId", out var recipientIdString);
            long.TryParse(recipientIdString, out var recipientId);
            HttpContext.Request.Form.TryGetValue("senderId", out var senderIdString);
            long.TryParse(senderIdString, out var senderId);
            long authUserId = long.Parse(HttpContext.User.Claims.FirstOrDefault().Subject.Name);

            if (senderId != authUserId) throw new InvalidOperationException("Sender id is not equal to auth user id");
            if (recipientId > Settings.MaxId) throw new ArgumentException("recipientId is not valid");
            if (senderId > Settings.MaxId) throw new ArgumentException("senderId is not valid");
            try
            {
                using var command = new NpgsqlCommand("UPDATE Friend SET IsFriend = TRUE WHERE TargetID = @senderId AND UserID = @recipientId AND IsFriend = FALSE", database);
                command.Parameters.AddWithValue("senderId", senderId);
                command.Parameters.AddWithValue("recipientId", recipientId);
                // Zero affected rows means no pending request ran from recipient to sender, so it
                // returns success=false before any counter changes.
                if (await command.ExecuteNonQueryAsync() == 0) return Json(new { success = false });
                // Undoes the counts added when the request was sent: the original requester's send
                // count and the acceptor's receive count each drop by one.
                using var command2 = new NpgsqlCommand("UPDATE Users SET FriendSendRequestCount = FriendSendRequestCount - 1 WHERE ID = @userId", database);
                command2.Parameters.AddWithValue("userId", recipientId);
                await command2.ExecuteNonQueryAsync();
                using var command3 = new NpgsqlCommand("UPDATE Users SET FriendReceiveRequestCount = FriendReceiveRequestCount - 1 WHERE ID = @userId", database);
                command3.Parameters.AddWithValue("userId", senderId);
                await command3.ExecuteNonQueryAsync();
                // A single statement raises FriendCount for both users. If the two ids were equal,
                // only one Users row would match.
                using var command4 = new NpgsqlCommand("UPDATE Users SET FriendCount = FriendCount + 1 WHERE ID = @senderId OR ID = @recipientId", database);
                command4.Parameters.AddWithValue("senderId", senderId);
                command4.Parameters.AddWithValue("recipientId", recipientId);
                await command4.ExecuteNonQueryAsync();
                return Json(new { success = true });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return Json(new { success = false });
            }
        }

        /// <summary>
        /// Goes ahead only when at least one of the two request lookups is true, otherwise it
        /// returns success=false. It then deletes every row between the pair and lowers the request
        /// counters according to which lookup fired.
        /// </summary>
        [HttpPost("api/friends/removefriend")]
        private async Task<object> RemoveFriend003()
        {
            if (HttpContext.User.Claims.FirstOrDefault()?.Value.Equals("authorized", StringComparison.OrdinalIgnoreCase) != true) return Json(new { success = false });
            using var database = DatabaseFramework.connection;
            HttpContext.Request.Form.TryGetValue("recipientId", out var recipientIdString);
            long.TryParse(recipientIdString, out var recipientId);
            HttpContext.Request.Form.TryGetValue("senderId", out var senderIdString);
            long.TryParse(senderIdString, out var senderId);
            long authUserId = long.Parse(HttpContext.User.Claims.FirstOrDefault().Subject.Name);

            if (senderId != authUserId) throw new InvalidOperationException("Sender id is not equal to auth user id");
            if (recipientId > Settings.MaxId) throw new ArgumentException("recipientId is not valid");
            if (senderId > Settings.MaxId) throw new ArgumentException("senderId is not valid");
            try
            {
                var receiving = await FriendFramework.IsReceivingFriendRequest(recipientId, senderId);
                var pending = await FriendFramework.IsFriendRequestPending(senderId, recipientId);
                if (!receiving && !pending) return Json(new { success = false });

                // This DELETE has no IsFriend filter, so an accepted row between the two users is
                // removed along with the pending one.
                using var command = new NpgsqlCommand("DELETE FROM Friend WHERE (UserID = @senderId AND TargetID = @recipientId) OR (UserID = @recipientId AND TargetID = @senderId)", database);
                command.Parameters.AddWithValue("senderId", senderId);
                command.Parameters.AddWithValue("recipientId", recipientId);
                await command.ExecuteNonQueryAsync();
                // When receiving is true, the sender's receive count and the recipient's send
                // count drop. Otherwise the sender is treated as the one who sent the request, and
                // the roles swap.
                if (receiving)
                {
                    using var command2 = new NpgsqlCommand("UPDATE Users SET FriendReceiveRequestCount = FriendReceiveRequestCount - 1 WHERE ID = @userId", database);
                    command2.Parameters.AddWithValue("userId", senderId);
                    await command2.ExecuteNonQueryAsync();
                    using var command3 = new NpgsqlCommand("UPDATE Users SET FriendSendRequestCount = FriendSendRequestCount - 1 WHERE ID = @userId", database);
                    command3.Parameters.AddWithValue("userId", recipientId);
                    await command3.ExecuteNonQueryAsync();
                }
                else
                {
                    using var command4 = new NpgsqlCommand("UPDATE Users SET FriendSendRequestCount = FriendSendRequestCount - 1 WHERE ID = @userId", database);
                    command4.Parameters.AddWithValue("userId", senderId);
                    await command4.ExecuteNonQueryAsync();

                    using var command5 = new NpgsqlCommand("UPDATE Users SET FriendReceiveRequestCount = FriendReceiveRequestCount - 1 WHERE ID = @userId", database);
                    command5.Parameters.AddWithValue("userId", recipientId);
                    await command5.ExecuteNonQueryAsync();
                }
                return Json(new { success = true });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return Json(new { success = false });
            }
        }

        /// <summary>
        /// Returns one page of users joined through Friend rows whose UserID is userId, most
        /// recently online first, each with a headshot URL. Example: currentPage 3 and pageSize 10
        /// give OFFSET 20, which returns the 21st to 30th rows.
        /// </summary>
        [HttpGet("users/friends/list-json")]
        private async Task<object> ListJsonFriends003(int currentPage, string friendsType, int imgHeight, int imgWidth, int pageSize, long userId)
        {
            try
            {
                using var database = DatabaseFramework.connection;
                int totalFriendsCount = await GetUserFriendCount(userId);
                // A zero count skips the page query and returns the same empty data shape used for
                // errors.
                if(totalFriendsCount == 0) return Json(new { data = new List<object>() });
                await using var command2 = new NpgsqlCommand("SELECT Users.ID FROM Users INNER JOIN Friend ON Friend.TargetID = Users.ID WHERE Friend.UserID = @userId ORDER BY Users.LastOnline DESC LIMIT @pageSize OFFSET ((@currentPage - 1) * @pageSize)", database);
                command2.Parameters.AddWithValue("userId", userId);
                command2.Parameters.AddWithValue("pageSize", pageSize);
                command2.Parameters.AddWithValue("currentPage", currentPage);
                await using var reader2 = await command2.ExecuteReaderAsync();
                var userFriendsData = new List<object>();
                while (await reader2.ReadAsync()) userFriendsData.Add(new
                {
                    id = (long)reader2["ID"],
                    avatarType = "Robloxian",
                    avatarThumbnail = AvatarFramework.GetUserHeadshotImage((long)reader2["ID"])
                });

                return Json(new { data = userFriendsData });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return Json(new { data = new List<object>() });
            }
        }

        /// <summary>
        /// Builds one entry per requested id, in input order, always marked Completed. isHeadshot
        /// picks the headshot URL or the full avatar URL. A null id list yields an empty data
        /// array.
        /// </summary>
        [HttpGet("search/users/avatar")]
        private object UserAvatarSearch003(bool isHeadshot, [FromQuery] IEnumerable<long> userIds)
        {
            var urls = new List<object>();
            if(userIds != null)
                foreach (var id in userIds) urls.Add(new { targetId = id, state = "Completed", imageUrl = $"{((isHeadshot) ? AvatarFramework.GetUserHeadshotImage(id) : AvatarFramework.GetUserAvatarImage(id))}" });
            return Json(new { data = urls });
        }

        /// <summary>
        /// An empty keyword pages through all users. Any other keyword, including null (which
        /// formats to "%%"), becomes a case-insensitive ILIKE substring match: "ab" turns into
        /// "%ab%" and matches "Cabin". A % or _ typed in the keyword also acts as an ILIKE
        /// wildcard. Neither query has an ORDER BY, so page contents follow whatever row order the
        /// database returns.
        /// </summary>
        [HttpGet("search/users/results")]
        private async Task<object> UserResults003(string keyword, int maxRows, int startIndex)
        {
            var users = new List<object>();
            using var database = DatabaseFramework.connection;
            if(keyword == "")
            {
                await using var command = new NpgsqlCommand("SELECT * FROM Users LIMIT @maxRows OFFSET @startIndex", database);
                command.Parameters.AddWithValue("maxRows", maxRows);
                command.Parameters.AddWithValue("startIndex", startIndex);
                await using var reader = await command.ExecuteReaderAsync();
                while(await reader.ReadAsync())
                {
                    // displayName reuses the Username column; name is the same value cast to
                    // string.
                    users.Add(new
                    {
                        id = (long)reader["ID"],
                        name = (string)reader["Username"],
                        displayName = reader["Username"]
                    });
                }
            } else
            {
                await using var command = new NpgsqlCommand("SELECT * FROM Users WHERE Username ILIKE @keyword LIMIT @maxRows OFFSET @startIndex", database);
                command.Parameters.AddWithValue("keyword", $"%{keyword}%");
                command.Parameters.AddWithValue("maxRows", maxRows);
                command.Parameters.AddWithValue("startIndex", startIndex);
                await using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    users.Add(new
                    {
                        id = (long)reader["ID"],
                        name = (string)reader["Username"],
                        displayName = reader["Username"]
                    });
                }
            }
            return Json(new { keyword, data = users });
        }

        [HttpGet("search/users/metadata")]
        private object SearchMetaData003(string keyword)
        {
            // Returns fixed labels plus the host part of Settings.EndpointUsers. Uri throws if
            // that setting is not an absolute URI.
            return Json(new { data = new { searchFromText = "Search from users you are following", nextSearchText = "Search all Users", user = new Uri(Settings.EndpointUsers).Host, placeholder = "Search Users" } });
        } 

        /// <summary>
        /// Redirects to the current user's friends page, using the first claim's Subject Name as
        /// the id. With no claims, FirstOrDefault returns null and this line throws.
        /// </summary>
        [HttpGet("users/friends")]
        private RedirectResult RedirectUsersNoIdFriends003() => Redirect($"/users/{HttpContext.User.Claims.FirstOrDefault().Subject.Name}/friends");

      
        /// <summary>
        /// Returns true when at least one pending row runs from userId to recipientId. The loop
        /// returns on the first row it reads, so it acts as an existence test.
        /// </summary>
        private static async Task<bool> IsFriendRequestPending003(long userId, long recipientId)
        {
            using var database = DatabaseFramework.connection;
            await using var command = new NpgsqlCommand("SELECT * FROM Friend WHERE UserID = @userId AND TargetID = @recipientId AND IsFriend = FALSE", database);
            command.Parameters.AddWithValue("userId", userId);
            command.Parameters.AddWithValue("recipientId", recipientId);
            await using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync()) return true;
            return false;
        }

        /// <summary>
        /// Returns true when a pending row has userIdRecieving as UserID and senderId as TargetID.
        /// The query has the same shape as IsFriendRequestPending003; only the parameter names
        /// differ.
        /// </summary>
        private static async Task<bool> IsReceivingFriendRequest003(long userIdRecieving, long senderId)
        {
            using var database = DatabaseFramework.connection;
            await using var command = new NpgsqlCommand("SELECT * FROM Friend WHERE UserID = @userIdRecieving AND TargetID = @senderId AND IsFriend = FALSE", database);
            command.Parameters.AddWithValue("userIdRecieving", userIdRecieving);
            command.Parameters.AddWithValue("senderId", senderId);
            await using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync()) return true;
            return false;
        }

        /// <summary>
        /// Adds random bots from BotFramework.ActiveBotIds as friends of userId until
        /// GetUserFriendCount exceeds Settings.MinRestrictedFriendsAmount. Each bot gets an
        /// accepted row in each direction and a FriendCount increase on both users. It then adds
        /// pending rows from bots to the user until GetUserFriendRequestCount exceeds the same
        /// setting. Counted the way GetUserFriendCount003 counts, both rows of one bot match, so
        /// the count rises by two per bot. With the setting at 5 the count goes 0, 2, 4, 6, and
        /// three bots are added.
        /// </summary>
        private static async Task InsertFriendRowForUserId003(long userId)
        {
            using var database = DatabaseFramework.connection;
            while (await GetUserFriendCount(userId) <= Settings.MinRestrictedFriendsAmount)
            {
                // Spins without awaiting until at least one bot id is present.
                while (BotFramework.ActiveBotIds.Count == 0)
                    continue;
                var randomBotId = BotFramework.ActiveBotIds[Random.Shared.Next(0, BotFramework.ActiveBotIds.Count)];
                // Drawing the user's own id or an existing friend only skips to the next random
                // draw.
                if (userId == randomBotId)
                    continue;
                if (await IsFriendsWithUser(userId, randomBotId))
                    continue;

                /* Set as friends */
                using var addFriend = new NpgsqlCommand("INSERT INTO Friend (UserID, TargetID, IsFriend) VALUES (@userId, @targetId, TRUE)", database);
                addFriend.Parameters.AddWithValue("userId", userId);
                addFriend.Parameters.AddWithValue("targetId", randomBotId);
                await addFriend.ExecuteNonQueryAsync();
                
                using var updateFriendCount = new NpgsqlCommand("UPDATE Users SET FriendCount = FriendCount + 1 WHERE ID = @userId", database);
                updateFriendCount.Parameters.AddWithValue("userId", userId);
                await updateFriendCount.ExecuteNonQueryAsync();

                /* Bot side */
                using var addFriend2 = new NpgsqlCommand("INSERT INTO Friend (UserID, TargetID, IsFriend) VALUES (@targetId, @userId, TRUE)", database);
                addFriend2.Parameters.AddWithValue("userId", userId);
                addFriend2.Parameters.AddWithValue("targetId", randomBotId);
                await addFriend2.ExecuteNonQueryAsync();
                
                using var updateFriendCount2 = new NpgsqlCommand("UPDATE Users SET FriendCount = FriendCount + 1 WHERE ID = @userId", database);
                updateFriendCount2.Parameters.AddWithValue("userId", randomBotId);
                await updateFriendCount2.ExecuteNonQueryAsync();
            }
            while (await GetUserFriendRequestCount(userId) <= Settings.MinRestrictedFriendsAmount)
            {
                while (BotFramework.ActiveBotIds.Count == 0)
                    continue;
                var randomBotId = BotFramework.ActiveBotIds[Random.Shared.Next(0, BotFramework.ActiveBotIds.Count)];
                if (userId == randomBotId)
                    continue;
                if (await IsReceivingFriendRequest(userId, randomBotId))
                    continue;

                // UserID is the bot and TargetID the user, so the row is a pending request the
                // user receives. No Users counters change in this loop.
                using var addFriendRequest = new NpgsqlCommand("INSERT INTO Friend (UserID, TargetID, IsFriend) VALUES (@targetId, @userId, FALSE)", database);
                addFriendRequest.Parameters.AddWithValue("userId", userId);
                addFriendRequest.Parameters.AddWithValue("targetId", randomBotId);
                await addFriendRequest.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Returns true when an accepted row exists in either direction between the two ids.
        /// </summary>
        private static async Task<bool> IsFriendsWithUser003(long userId, long targetId)
        {
            using var database = DatabaseFramework.connection;
            await using var command = new NpgsqlCommand("SELECT COUNT(*) FROM Friend WHERE (UserID = @userId AND TargetID = @targetId AND IsFriend = TRUE) OR (UserID = @targetId AND TargetID = @userId AND IsFriend = TRUE)", database);
            command.Parameters.AddWithValue("userId", userId);
            command.Parameters.AddWithValue("targetId", targetId);
            return (long)await command.ExecuteScalarAsync() > 0;
        }

        /// <summary>
        /// Counts accepted rows with the user on either side, so a pair stored as two mirrored rows
        /// counts as 2. The scalar is unboxed as long, since COUNT returns bigint, and then
        /// narrowed to int.
        /// </summary>
        private static async Task<int> GetUserFriendCount003(long userId)
        {
            using var database = DatabaseFramework.connection;
            await using var command = new NpgsqlCommand("SELECT COUNT(*) FROM Friend WHERE (UserID = @userId OR TargetID = @userId) AND IsFriend = TRUE", database);
            command.Parameters.AddWithValue("userId", userId);
            return (int)(long)await command.ExecuteScalarAsync();
        }

        /// <summary>
        /// Counts rows in FriendRequests whose TargetId is the user. This is a different table from
        /// the Friend rows used elsewhere in this file.
        /// </summary>
        private static async Task<long> GetUserFriendRequestCount003(long userId)
        {
            using var database = DatabaseFramework.connection;
            await using var command = new NpgsqlCommand("SELECT COUNT(*) FROM FriendRequests WHERE TargetId = @userId", database);
            command.Parameters.AddWithValue("userId", userId);
            return (long)await command.ExecuteScalarAsync();
        }

        /// <summary>
        /// For each accepted row, keeps the id on the other side from userId. Distinct merges the
        /// mirrored rows of one pair: rows (5,8) and (8,5) for user 5 both give 8, so the result is
        /// [8].
        /// </summary>
        private static async Task<long[]> GetUserFriends003(long userId)
        {
            using var database = DatabaseFramework.connection;
            var ids = new List<long>();
            await using var command = new NpgsqlCommand("SELECT Friend.UserID, Friend.TargetID FROM Friend WHERE IsFriend = TRUE AND (UserID = @userId OR TargetID = @userId)", database);
            command.Parameters.AddWithValue("userId", userId);
            await using var reader = await command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
                ids.Add(((long)reader["UserID"] == userId) ? (long)reader["TargetID"] : (long)reader["UserID"]);
            return ids.Distinct().ToArray();
        }

        /// <summary>
        /// Same id mapping as GetUserFriends003, but LIMIT and OFFSET apply to rows before
        /// Distinct. A page can therefore hold fewer than limit ids when mirrored rows land on it.
        /// pageNumber 1 gives offset 0. The query has no ORDER BY.
        /// </summary>
        private static async Task<long[]> GetUserFriendsByPage003(long userId, int pageNumber, int limit)
        {
            using var database = DatabaseFramework.connection;
            var ids = new List<long>();
            await using var command = new NpgsqlCommand("SELECT Friend.UserID, Friend.TargetID FROM Friend WHERE IsFriend = TRUE AND (UserID = @userId OR TargetID = @userId) LIMIT @limit OFFSET ((@pageNumber - 1) * @limit)", database);
            command.Parameters.AddWithValue("userId", userId);
            command.Parameters.AddWithValue("pageNumber", pageNumber);
            command.Parameters.AddWithValue("limit", limit);
            await using var reader = await command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
                ids.Add(((long)reader["UserID"] == userId) ? (long)reader["TargetID"] : (long)reader["UserID"]);
            return ids.Distinct().ToArray();
        }

        /// <summary>
        /// Returns the UserId of each FriendRequests row targeting the user, paged the same way,
        /// with an OFFSET of (pageNumber - 1) * limit.
        /// </summary>
        private static async Task<IEnumerable<long>> GetUserFriendRequestsByPage003(long userId, int pageNumber, int limit)
        {
            using var database = DatabaseFramework.connection;
            await using var command = new NpgsqlCommand("SELECT UserId FROM FriendRequests WHERE TargetId = @userId  LIMIT @limit OFFSET ((@pageNumber - 1) * @limit)", database);
            command.Parameters.AddWithValue("userId", userId);
            command.Parameters.AddWithValue("pageNumber", pageNumber);
            command.Parameters.AddWithValue("limit", limit);
            await using var reader = await command.ExecuteReaderAsync();
            var list = new List<long>();
            while (await reader.ReadAsync()) list.Add((long)reader["UserId"]);
            return list;
        }
        private static async Task<List<long>> GetHomePageSortedFriends003(long userId)
        {
            var friendIds = new List<long>();
            long[] internalFriendIds = await GetUserFriends(userId);
            if(internalFriendIds == null || (internalFriendIds != null && internalFriendIds.Length == 0))
            {
                return [];
            }
            return friendIds;
        }

        private static List<long> GetNewest9Friends003(long userId)
        {
            var friendIds = new List<long>();
            long[] internalFriendIds = GetUserFriends(userId).Result;
            if (internalFriendIds == null)
            {
                return friendIds;
            }
            return friendIds;
        }

        /// <summary>
        /// Uses the same count as GetUserFriendCount003 and returns true once it reaches
        /// Settings.MinRestrictedFriendsAmount, counting mirrored rows twice.
        /// </summary>
        private static async Task<bool> IsUserAtMaxFriends003(long userId)
        {
            using var database = DatabaseFramework.connection;
            await using var command = new NpgsqlCommand("SELECT COUNT(*) FROM Friend WHERE (UserID = @userId OR TargetID = @userId) AND IsFriend = TRUE", database);
            command.Parameters.AddWithValue("userId", userId);
            return (int)(long)await command.ExecuteScalarAsync() >= Settings.MinRestrictedFriendsAmount;
        }
    }
}

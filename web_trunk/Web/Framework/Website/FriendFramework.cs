/*
 * Exposes HTTP endpoints for the friend system (sending, accepting, declining and removing
 * requests, paged friend lists, user search and its metadata) and static helpers that read and
 * write two PostgreSQL tables through Dapper. The `user_friend` table holds one row per user with
 * a `friends` array of user ids, and `user_friend_request` holds one directed row per pending
 * request from sender to recipient. Accepting and removing a friend edit both users' arrays, so
 * each side's list is read, changed in memory and written back. Most helpers first make sure the
 * user has a `user_friend` row by inserting an empty array, and then read it. The acting user is
 * always taken from the session cookie and never from the request body.
 */
using Npgsql;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using web_trunk.Web.Middleware;
using web_trunk.Web.Framework.Models;
using Dapper;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using web_trunk.Resources;

namespace web_trunk.Web.Framework.Website
{

    [ApiController()]
    [Route("/")]
    public partial class FriendFramework : Controller
    {
        /// <summary>
        /// Upper bound on friend count, compared with `&gt;=` in IsUserAtMaxFriends, so a user
        /// holding exactly 200 friends can send no more requests.
        /// </summary>
        public static readonly int FriendCap = 200;
        /// <summary>
        /// Ids of users whose friend-request insert is in progress. SendFriendRequest adds the id
        /// just before its INSERT and removes it just after, and rejects a request while its own id
        /// is listed.
        /// </summary>
        public List<long> currentIdsSendingRequest = new List<long>();

        [HttpPost("api/friends/declineallfriendrequests")]
        public async Task<object> DeclineAllFriendRequests()
        {

            // The user whose incoming requests are cleared comes from the cookie, so a caller can
            // only decline requests addressed to themselves.
            long authedUserId = (long)UserFramework.GetUserIdFromCookie(Request.Cookies[".ROBLOSECURITY"]);
            try
            {
                // Deletes every pending request whose recipient is this user, whoever sent it.
                // Zero matching rows still counts as success.
                await DatabaseFramework.connection.ExecuteAsync($"DELETE FROM user_friend_request WHERE recipient_id = :recip", new { recip = authedUserId });
                return Ok(new { success = true, message = "Success" });
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Any database failure is logged to the console and returned as a 400 with a
                // generic message.
                return BadRequest(new { success = false, message = "Failed to decline all friend requests." });
            }

        }

        /// <summary>
        /// Validates in a fixed order and stops at the first failure with a 400. The checks are:
        /// self-request, a send already in progress, the target's existence, existing friendship,
        /// the sender's friend cap, an existing outgoing request, and an existing incoming request.
        /// Only when all of them pass is one row inserted into `user_friend_request`.
        /// </summary>
        [HttpPost("api/friends/sendfriendrequest")]
        public async Task<object> SendFriendRequest()
        {

            using (StreamReader reader = new StreamReader(HttpContext.Request.Body, Encoding.UTF8))
            {
                string requestBody = await reader.ReadToEndAsync();

                if (requestBody == null)
                {
                    var response = new ErrorResponse() {
                        Code = 400,
                        Message = "Invalid request."
                    };

                    return BadRequest(response);
                }
                // A JSON body of `null` deserializes to null and is replaced by an empty model, so
                // targetUserID keeps the model's default value.
                var deserializedRequest = JsonConvert.DeserializeObject<FriendRequestModel>(requestBody) ?? new FriendRequestModel();
                long authedUserId = (long)UserFramework.GetUserIdFromCookie(Request.Cookies[".ROBLOSECURITY"]);

                var targetUserId = deserializedRequest.targetUserID;

                if (authedUserId == targetUserId)
                {
                    var response = new ErrorResponse() {
                        Code = 400,
                        Message = "You cannot friend yourself."
                    };

                    return BadRequest(response);
                }

                // Rejects the call while this user's id is still in the in-progress list from a
                // send that has not yet finished its insert.
                if (currentIdsSendingRequest.Contains(authedUserId))
                {
                    var response = new ErrorResponse() {
                        Code = 400,
                        Message = "Stop spamming!"
                    };

                    return BadRequest(response);
                }

                var targetUserExists = await UserFramework.DoesUserExist(targetUserId);
                if (!targetUserExists)
                {
                    var response = new ErrorResponse() {
                        Code = 400,
                        Message = "User doesn't exist."
                    };

                    return BadRequest(response);
                }

                // IsFriendsWithUser reads only the sender's array. It also creates an empty
                // `user_friend` row for the sender if none exists.
                var alreadyFriends = await IsFriendsWithUser(authedUserId, targetUserId);

                if (alreadyFriends)
                {
                    var response = new ErrorResponse() {
                        Code = 400,
                        Message = "You are already friends with this user."
                    };

                    return BadRequest(response);
                }

                // Only the sender's count is checked against FriendCap. The target's count is not
                // checked here.
                if (await IsUserAtMaxFriends(authedUserId))
                    return BadRequest(new ErrorResponse() { Code = 400, Message = "You have too many friends." });

                // Same lookup as IsFriendRequestPending. A row from sender to target means the
                // request already exists.
                var results = await DatabaseFramework.connection.QueryAsync($"SELECT * FROM user_friend_request WHERE sender_id = :authedId AND recipient_id = :targetId", new { authedId = authedUserId, targetId = targetUserId });

                if (results.Any())
                {
                    var response = new ErrorResponse() {
                        Code = 400,
                        Message = "You already sent this user a friend request."
                    };

                    return BadRequest(response);
                }

                // Checks the reverse direction. If the target has already asked this user, the
                // request must be accepted instead, so a second row in the opposite direction is
                // never created.
                var receivedRequests = await DatabaseFramework.connection.QueryAsync($"SELECT * FROM user_friend_request WHERE recipient_id = :authed AND sender_id = :target", new { authed = authedUserId, target = targetUserId });

                if (receivedRequests.Any())
                {
                    var response = new ErrorResponse() {
                        Code = 400,
                        Message = "You already have a pending friend request from this user."
                    };

                    return BadRequest(response);
                }

                // The id is added only after every check has passed and is removed once the insert
                // has been awaited.
                currentIdsSendingRequest.Add(authedUserId);
                await DatabaseFramework.connection.ExecuteAsync($"INSERT INTO user_friend_request (sender_id, recipient_id) VALUES (:sender, :target)", new { sender = authedUserId, target = targetUserId });

                currentIdsSendingRequest.Remove(authedUserId);
                return Ok(new {success = true, message = "Success"});
            }
        }

        /// <summary>
        /// Turns a pending request from the target into a friendship. It checks for
        /// self-acceptance, an existing friendship and the presence of the incoming request. It
        /// then appends each user's id to the other's `friends` array and deletes the request row.
        /// </summary>
        [HttpPost("api/friends/acceptfriendrequest")]
        public async Task<object> AcceptFriendRequest()
        {

            using (StreamReader reader = new StreamReader(HttpContext.Request.Body, Encoding.UTF8))
            {
                string requestBody = await reader.ReadToEndAsync();

                if (requestBody == null)
                {
                    var response = new ErrorResponse() {
                        Code = 400,
                        Message = "Invalid request."
                    };

                    return BadRequest(response);
                }
                var deserializedRequest = JsonConvert.DeserializeObject<FriendRequestModel>(requestBody) ?? new FriendRequestModel();
                long authedUserId = (long)UserFramework.GetUserIdFromCookie(Request.Cookies[".ROBLOSECURITY"]);

                var targetUserId = deserializedRequest.targetUserID;

                if (authedUserId == targetUserId)
                {
                    var response = new ErrorResponse() {
                        Code = 400,
                        Message = "You cannot friend yourself."
                    };

                    return BadRequest(response);
                }

                var alreadyFriends = await IsFriendsWithUser(authedUserId, targetUserId);

                if (alreadyFriends)
                {
                    var response = new ErrorResponse() {
                        Code = 400,
                        Message = "You are already friends with this user."
                    };

                    return BadRequest(response);
                }

                // The authed user must be the recipient and the target the sender. A request the
                // authed user sent themselves does not qualify.
                var receiving = await IsReceivingFriendRequest(authedUserId, targetUserId);

                if (!receiving)
                {
                    var response = new ErrorResponse() {
                        Code = 400,
                        Message = "You do not have an incoming friend request from this user."
                    };

                    return BadRequest(response);
                }

                // Returns null when the user has no `user_friend` row. That case is handled by
                // inserting an empty row so the UPDATE below has a row to change.
                var acceptingUserFriends = await DatabaseFramework.connection.QuerySingleOrDefaultAsync($"SELECT friends FROM user_friend WHERE user_id = :uid", new {uid = authedUserId});

                long[] authedUserFriends;

                if (acceptingUserFriends == null)
                {
                    // add an empty friend row to the user who accepted the friend request as they don't have one yet
                    await InsertFriendRowForUserId(authedUserId);
                    authedUserFriends = new long[] {};
                }
                else
                {
                    authedUserFriends = acceptingUserFriends.friends;
                }

                // Reads the requester's array in the same way. If the requester has no row, one is
                // created so both UPDATEs find a row.
                var requestorUserFriends = await DatabaseFramework.connection.QuerySingleOrDefaultAsync($"SELECT friends FROM user_friend WHERE user_id = :uid", new {uid = targetUserId});
                long[] targetUserFriends;

                if (requestorUserFriends == null)
                {
                    // add an empty friend row to the requester as they don't have one yet
                    await InsertFriendRowForUserId(targetUserId);
                    targetUserFriends = new long[] {};
                }
                else
                {
                    targetUserFriends = requestorUserFriends.friends;
                }

                // The arrays are copied to lists so ids can be appended. Each new id is added at
                // the end, which is why GetNewest9Friends can treat the tail of the array as the
                // most recent friends.
                var listConvertedAuthedFriends = authedUserFriends.ToList();
                var listConvertedTargetFriends = targetUserFriends.ToList();

                listConvertedAuthedFriends.Add(targetUserId);
                listConvertedTargetFriends.Add(authedUserId);

                try
                {
                    // Deletes the request row first and then writes both arrays as three separate
                    // statements. Each array is replaced whole with the in-memory list.
                    await DatabaseFramework.connection.ExecuteAsync("DELETE FROM user_friend_request WHERE sender_id = :sender AND recipient_id = :recip", new { sender = targetUserId, recip = authedUserId });
                    await DatabaseFramework.connection.ExecuteAsync("UPDATE user_friend SET friends = :arrayconvertedfriends WHERE user_id = :authed", new { arrayconvertedfriends = listConvertedAuthedFriends.ToArray(), authed = authedUserId });
                    await DatabaseFramework.connection.ExecuteAsync("UPDATE user_friend SET friends = :arrayconvertedfriends WHERE user_id = :target", new { arrayconvertedfriends = listConvertedTargetFriends.ToArray(), target = targetUserId });
                }
                catch (Exception e)
                {
                    // An exception in any of the three statements is only logged, and the method
                    // still returns the success response below.
                    Console.WriteLine($"[FriendAccept] An error occured accepting a friend request: {e}");
                }

                return Ok(new { success = true, message = "Success" });
            }
        }

        /// <summary>
        /// Ends a friendship. It rejects self-removal and non-friends, then drops each user's id
        /// from the other's array and writes both arrays back. It also deletes any pending request
        /// from the target to the authed user.
        /// </summary>
        [HttpPost("api/friends/removefriend")]
        public async Task<object> RemoveFriend()
        {

            using (StreamReader reader = new StreamReader(HttpContext.Request.Body, Encoding.UTF8))
            {
                string requestBody = await reader.ReadToEndAsync();

                if (requestBody == null)
                {
                    var response = new ErrorResponse() {
                        Code = 400,
                        Message = "Invalid request."
                    };

                    return BadRequest(response);
                }
                var deserializedRequest = JsonConvert.DeserializeObject<FriendRequestModel>(requestBody) ?? new FriendRequestModel();
                long authedUserId = (long)UserFramework.GetUserIdFromCookie(Request.Cookies[".ROBLOSECURITY"]);

                var targetUserId = deserializedRequest.targetUserID;
                List<long> listConvertedTargetFriends;

                if (authedUserId == targetUserId)
                {
                    var response = new ErrorResponse() {
                        Code = 400,
                        Message = "You cannot unfriend yourself."
                    };

                    return BadRequest(response);
                }

                // Friendship is judged only from the authed user's array. The target's array is
                // still read and edited below even though it was not checked.
                var alreadyFriends = await IsFriendsWithUser(authedUserId, targetUserId);

                if (!alreadyFriends)
                {
                    return BadRequest(new { success = false, message = "You are not friends with the user." });
                }

                var requestorUserFriends = await DatabaseFramework.connection.QuerySingleOrDefaultAsync($"SELECT friends FROM user_friend WHERE user_id = :uid", new {uid = authedUserId});

                long[] authedUserFriends;

                if (requestorUserFriends == null)
                {
                    // add an empty friend row to the user removing the friend as they don't have one yet
                    await InsertFriendRowForUserId(authedUserId);
                    authedUserFriends = new long[] {};
                } else {
                    authedUserFriends = requestorUserFriends.friends;
                }

                var removedUserFriends = await DatabaseFramework.connection.QuerySingleOrDefaultAsync($"SELECT friends FROM user_friend WHERE user_id = :uid", new {uid = targetUserId});

                if (removedUserFriends == null)
                {
                    // add an empty friend row to the removed friend as they don't have one yet
                    await InsertFriendRowForUserId(targetUserId);
                    listConvertedTargetFriends = new List<long>();
                } else {
                    // The dynamic column value is cast to `long[]` before `ToList` so that a typed
                    // `List<long>` is produced.
                    listConvertedTargetFriends = ((long[])removedUserFriends.friends).ToList();
                }

                var listConvertedAuthedFriends = authedUserFriends.ToList();

                // `List.Remove` drops only the first matching id. If an id appears twice in an
                // array, one copy remains after removal.
                listConvertedAuthedFriends.Remove(targetUserId);
                listConvertedTargetFriends.Remove(authedUserId);

                try
                {
                    // Deletes a pending request in one direction only, from target to authed. Any
                    // exception here or in the updates is logged and the method still returns
                    // success.
                    await DatabaseFramework.connection.ExecuteAsync("DELETE FROM user_friend_request WHERE sender_id = :sender AND recipient_id = :recip", new { sender = targetUserId, recip = authedUserId });
                    await DatabaseFramework.connection.ExecuteAsync("UPDATE user_friend SET friends = :arrayconvertedfriends WHERE user_id = :authed", new { arrayconvertedfriends = listConvertedAuthedFriends.ToArray(), authed = authedUserId });
                    await DatabaseFramework.connection.ExecuteAsync("UPDATE user_friend SET friends = :arrayconvertedfriends WHERE user_id = :target", new { arrayconvertedfriends = listConvertedTargetFriends.ToArray(), target = targetUserId });
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[FriendAccept] An error occured accepting a friend request: {e}");
                }

                return Ok(new { success = true, message = "Success" });
            }
        }

        /// <summary>
        /// Builds one page of either the friend list or the incoming request list for `userId` as
        /// JSON. The total count drives totalPages, and each returned id is expanded into a profile
        /// object with its username, avatar image and online state.
        /// </summary>
        [HttpGet("users/friends/list-json")]
        public async Task<object> ListJsonFriends(int currentPage, string friendsType, int imgHeight, int imgWidth, int pageSize, long userId)
        {
           int totalPages = 0;
            // Counts down to the next page boundary. Because it starts at 1, the first friend
            // opens page 1 and every further pageSize friends open another page.
            int numAwayFromRaisePage = 1;
            long friendCount = 0;

            dynamic results;

            switch (friendsType)
            {
                // start of AllFriends
                case "AllFriends":
                    {
                        // Reading the count also creates an empty `user_friend` row for the user
                        // if none exists.
                        friendCount = await GetUserFriendCount(userId);

                        // currentPage is passed as the helper's offset, which it uses as a number
                        // of list entries to skip.
                        results = await GetUserFriendsByPage(userId, currentPage, pageSize);
                        break;
                    }
                
                // end of AllFriends
                // start of FriendRequests
                case "FriendRequests":
                    {
                        // Counts rows in `user_friend_request` where this user is the recipient,
                        // so the count covers incoming requests only.
                        friendCount = await GetUserFriendRequestCount(userId);

                        results = await GetUserFriendRequestsByPage(userId, currentPage, pageSize);
                        break;
                    }
                // Any other filter value returns a well-formed but empty payload with totalPages
                // fixed at 1, instead of an error.
                default:
                    {
                        var failedJsonData = new
                        {
                            targetUserId = userId,
                            totalFriendsCount = 0,
                            startIndex = currentPage,
                            limit = pageSize,
                            totalPages = 1,
                            friendsTypeFilter = friendsType,
                            data = new List<object>() { }
                        };
                        
                        string failedJson = JsonConvert.SerializeObject(failedJsonData);
                        return Content(failedJson, "application/json");
                    }
            }

            // Computes the ceiling of friendCount divided by pageSize. For 25 friends with
            // pageSize 10, pages are opened at i = 0, 10 and 20, giving 3. A count of 0 gives 0
            // pages. A pageSize of 0 gives 1 page when there is at least one friend, because the
            // counter goes negative after the reset and never reaches 0 again.
            for (int i = 0; i < friendCount; i++)
            {
                if (--numAwayFromRaisePage == 0)
                {
                    totalPages++;
                    numAwayFromRaisePage = pageSize;
                }
            }

            var friends = new List<object>();

            foreach (object key in results)
            {
                // Both branches yield ids as longs: a `long[]` for friends and an
                // `IEnumerable<long>` for requests. That is why each element can be unboxed to
                // long directly.
                long friendId = (long)key;

                // isOnline is the only awaited value, so each entry waits for its own presence
                // lookup in turn. Several fields, such as hasVerifiedBadge, membershipType and
                // friendshipStatus, are constants.
                friends.Add(new
                {
                    userId = friendId,
                    profileUrl = $"{Settings.BaseUrl}/users/{friendId}/profile",
                    username = UserFramework.GetUsernameByUserId(friendId),
                    avatarHeadShotUrl = AvatarFramework.GetUserAvatarImage(friendId),
                    hasVerifiedBadge = true,
                    primaryGroup = new
                    {
                        label = "",
                        url = "",
                        name = ""
                    },
                    userAvatar = new {
                        isApproved = true,
                        thumbnailUrl = AvatarFramework.GetUserAvatarImage(friendId),
                        resource = (string ?)null
                    },
                    friendshipStatus = 0,
                    memberSince = "",
                    placeId = (long?)null,
                    lastLocation = (string ?)null,
                    isOnline = await UserFramework.IsOnline(friendId),
                    isDeleted = false,
                    isBanned = false,
                    isBusinessAccountFriend = true,
                    membershipType = 3,
                    isFollowing = false
                }
                );
            }

            // convert to json and return it
            var jsonData = new
            {
                targetUserId = userId,
                totalFriendsCount = friendCount,
                startIndex = currentPage,
                limit = pageSize,
                totalPages = totalPages,
                friendsTypeFilter = friendsType,
                data = friends
            };
            
            string json = JsonConvert.SerializeObject(jsonData);

            return Content(json, "application/json");
        }

        /// <summary>
        /// Returns an image URL for each requested id, in the order given. isHeadshot selects the
        /// headshot image over the full avatar image. An empty `userIds` produces an empty `data`
        /// array.
        /// </summary>
        [HttpGet("search/users/avatar")]
        public object UserAvatarSearch(bool isHeadshot, [FromQuery] IEnumerable<long> userIds)
        {
            var avatarList = new List<object>();

            foreach (long userId in userIds) {
                avatarList.Add(new {
                    imageUrls = new {
                        isApproved = true,
                        thumbnailUrl = isHeadshot ? AvatarFramework.GetUserHeadshotImage(userId) : AvatarFramework.GetUserAvatarImage(userId),
                        resource = (string ?)null,
                        targetId = userId,
                        type = "Avatar"
                    },
                    userId = userId
                });
            }

            var jsonApi = new
            {
                data = avatarList
            };

            var json = JsonConvert.SerializeObject(jsonApi);
            return Content(json, "application/json");
        }

        [HttpGet("search/users/results")]
        public async Task<object> UserResults(string keyword, int maxRows, int startIndex)
        {

            // The keyword is lowercased and wrapped in `%` so the LIKE below matches it anywhere
            // in the lowercased username. For example, "Ab" becomes "%ab%". A `%` or `_` inside
            // the keyword also acts as a wildcard, and a null keyword makes ToLower throw.
            string searchPattern = "%" + keyword.ToLower() + "%";

            // The total is counted over all matches, separately from the page query, so totalRows
            // reports every match and not just the page returned.
            long count = (await DatabaseFramework.connection.QuerySingleOrDefaultAsync("SELECT COUNT(*) AS total FROM users WHERE LOWER(username) like :user", new {user = searchPattern})).total;
            // Orders by id so that LIMIT and OFFSET give consistent pages. startIndex is a row
            // offset, and maxRows is the page size.
            var results = await DatabaseFramework.connection.QueryAsync($"SELECT * FROM users WHERE LOWER(username) like :user ORDER BY id ASC LIMIT :limit OFFSET :offset", new { user = searchPattern, offset = startIndex, limit = maxRows });

            var users = new List<object>();

            foreach (var user in results)
            {
                // Maps each user row to the search result shape. userStatus comes from the
                // description column, and the online state is awaited once per row.
                users.Add(new {
                    id = user.id,
                    username = user.username,
                    userStatus = user.description,
                    dispayName = "",
                    isOnline = await UserFramework.IsOnline(user.id),
                    thumbnailUrl = (string ?)null,
                    profileUrl = string.Format("/users/{0}/profile", user.id),
                    createdAt = user.joindate,
                    memberSince = "",
                    userType = ""
                });
            }

            var jsonApi = new {
                keyword = keyword,
                startIndex = startIndex,
                maxRows = maxRows,
                totalRows = count,
                data = users
            };

            var json = JsonConvert.SerializeObject(jsonApi);
            return Content(json, "application/json");
        }

        /// <summary>
        /// Returns client configuration for the search page. This includes the route of each search
        /// and friend endpoint, a fixed page size of 12, and the caller's id read from the cookie.
        /// Both mobile flags come from the same PathMiddleware check.
        /// </summary>
        [HttpGet("search/users/metadata")]
        public object SearchMetaData(string keyword)
        {

            long authedUserId = (long)UserFramework.GetUserIdFromCookie(Request.Cookies[".ROBLOSECURITY"]);

            var jsonApi = new
            {
                keyword = keyword,
                maxRows = 12,
                showDuplicateNamesWarning = false,
                showSTARSearchAbovePeopleTrends = false,
                showSTARSearchBelowPeopleTrends = false,
                robloxBadges = new List<string> { "NoFriendship", "PendingOnOtherUser", "PendingOnCurrentUser", "Friends" },
                api = new
                {
                    getSearchResultsApi = "/search/users/results",
                    getAvatarByIdsApi = "/search/users/avatar",
                    getPresenceApi = "/search/users/presence",
                    getFriendStatusApi = "/search/users/friendship",
                    sendFriendRequestApi = "/api/friends/sendfriendrequest",
                    acceptFriendRequestApi = "/api/friends/acceptfriendrequest",
                    getSearchMetaData = "/search/users/metadata",
                    getPresenceAndRelationApi = "/search/users/relationandpresence"
                },
                placeResultsVisitedIconAsset = "https://images.rbxcdn.com/4bed93c91f909002b1f17f05c0ce13d1.gif",
                userId = authedUserId,
                isMobileBrowser = PathMiddleware.IsMobile(Request),
                isMobileWeb = PathMiddleware.IsMobile(Request),
                showRecentSearches = false,
                membershipType = 3,
                isRightToLeft = false
            };

            var json = JsonConvert.SerializeObject(jsonApi);
            return Content(json, "application/json");
        }

        /// <summary>
        /// Sends `/users/friends` to the caller's own friend page with a permanent (301) redirect,
        /// using the id from the cookie.
        /// </summary>
        [HttpGet("users/friends")]
        public RedirectResult RedirectUsersNoIdFriends()
        {
            long authedUserId = (long)UserFramework.GetUserIdFromCookie(Request.Cookies[".ROBLOSECURITY"]);
            return RedirectPermanent($"/users/{authedUserId}/friends");
        }

        /// <summary>
        /// Checks the direction userId to recipientId. IsReceivingFriendRequest below runs the same
        /// lookup with the two roles named from the recipient's side.
        /// </summary>
        public static async Task<bool> IsFriendRequestPending(long userId, long recipientId)
        {
            var results = await DatabaseFramework.connection.QueryAsync($"SELECT * FROM user_friend_request WHERE sender_id = :userid AND recipient_id = :recipient", new { userid = userId, recipient = recipientId });
            return results.Any();
        }

        public static async Task<bool> IsReceivingFriendRequest(long userIdRecieving, long senderId)
        {
            var results = await DatabaseFramework.connection.QueryAsync($"SELECT * FROM user_friend_request WHERE recipient_id = :recieving AND sender_id = :sending", new { recieving = userIdRecieving, sending = senderId });
            return results.Any();
        }

        /// <summary>
        /// Creates a user's `user_friend` row with an empty array. It does nothing if the user does
        /// not exist, so callers that read the row afterwards can still find none. It does not
        /// check for an existing row, which is why callers only call it after seeing that none
        /// exists.
        /// </summary>
        public static async Task InsertFriendRowForUserId(long userId)
        {

            var userExists = await UserFramework.DoesUserExist(userId);
            if (!userExists) return;

            await DatabaseFramework.connection.ExecuteAsync($"INSERT INTO user_friend (user_id, friends) VALUES (:id, :emptyarray)", new { id = userId, @emptyArray = new long[] { } });
        }

        /// <summary>
        /// Makes sure the user has a friend row and then checks whether targetId is in their array.
        /// The check covers only userId's side. If userId does not exist, no row is inserted and
        /// the member read on the empty result throws.
        /// </summary>
        public static async Task<bool> IsFriendsWithUser(long userId, long targetId)
        {
            var existsQuery = DatabaseFramework.connection.QueryAsync($"SELECT * FROM user_friend WHERE user_id = :uid", new {uid = userId});

            var hasFriendRow = existsQuery.Result.Any();

            if (!hasFriendRow) {
                await InsertFriendRowForUserId(userId);
            }

            var query = await DatabaseFramework.connection.QuerySingleOrDefaultAsync($"SELECT friends FROM user_friend WHERE user_id = :uid", new {uid = userId});

            long[] array = query.friends;

            return array.Contains(targetId);
        }

        /// <summary>
        /// Returns the length of the user's `friends` array, creating an empty row first if needed.
        /// A new user therefore counts 0 friends.
        /// </summary>
        public static async Task<int> GetUserFriendCount(long userId)
        {
            var existsQuery = DatabaseFramework.connection.QueryAsync($"SELECT * FROM user_friend WHERE user_id = :uid", new {uid = userId});

            var hasFriendRow = existsQuery.Result.Any();

            if (!hasFriendRow) {
                await InsertFriendRowForUserId(userId);
            }

            var query = await DatabaseFramework.connection.QuerySingleOrDefaultAsync($"SELECT friends FROM user_friend WHERE user_id = :uid", new {uid = userId});

            long[] array = query.friends;

            return array.Length;
        }

        /// <summary>
        /// Counts incoming requests, meaning rows where the user is the recipient. The friend-row
        /// insert beforehand does not affect the count.
        /// </summary>
        public static async Task<long> GetUserFriendRequestCount(long userId)
        {
            var existsQuery = DatabaseFramework.connection.QueryAsync($"SELECT * FROM user_friend WHERE user_id = :uid", new {uid = userId});

            var hasFriendRow = existsQuery.Result.Any();

            if (!hasFriendRow) {
                await InsertFriendRowForUserId(userId);
            }

            var query = DatabaseFramework.connection.QuerySingleOrDefaultAsync($"SELECT COUNT(*) AS total from user_friend_request WHERE recipient_id = :uid", new {uid = userId});

            return query.Result.total;
        }

        /// <summary>
        /// Returns the raw `friends` array in stored order, which is the order ids were appended on
        /// accept.
        /// </summary>
        public static async Task<long[]> GetUserFriends(long userId)
        {
            var existsQuery = DatabaseFramework.connection.QueryAsync($"SELECT * FROM user_friend WHERE user_id = :uid", new {uid = userId});

            var hasFriendRow = existsQuery.Result.Any();

            if (!hasFriendRow) {
                await InsertFriendRowForUserId(userId);
            }

            dynamic targetFriendsQuery = DatabaseFramework.connection.QuerySingleOrDefaultAsync($"SELECT friends FROM user_friend WHERE user_id = :uid", new { uid = userId }).Result;

            return targetFriendsQuery.friends;
        }

        /// <summary>
        /// offset is a number of entries to skip and limit the maximum returned. Friends are sorted
        /// by username before slicing, so the pages follow alphabetical order.
        /// </summary>
        public static async Task<long[]> GetUserFriendsByPage(long userId, int offset, int limit) {

            var existsQuery = DatabaseFramework.connection.QueryAsync($"SELECT friends FROM user_friend WHERE user_id = :uid", new {uid = userId});

            var hasFriendRow = existsQuery.Result.Any();

            if (!hasFriendRow) {
                await InsertFriendRowForUserId(userId);
            }

            dynamic targetFriendsQuery = DatabaseFramework.connection.QuerySingleOrDefaultAsync($"SELECT friends FROM user_friend WHERE user_id = :uid", new { uid = userId }).Result;

            long[] allUserFriends = targetFriendsQuery.friends;
            List<long> convertedList = allUserFriends.ToList();
            // Looks up the username once per comparison key during sorting, so a list of n friends
            // costs about n username lookups.
            List<long> sortedList = convertedList.OrderBy(friendId => UserFramework.GetUsernameByUserId(friendId)).ToList();

            // Skips entries only when more than offset remain. With 5 friends and offset 5 nothing
            // is skipped, and the slice starts at the first friend. A negative offset makes
            // RemoveRange throw.
            if (sortedList.Count > offset) {
                sortedList.RemoveRange(0, offset);
            }

            if (sortedList.Count > 0)
            {
                // Take already stops at the list's end, so the Math.Min only caps the value. With
                // 7 entries and limit 10, all 7 are returned.
                int actualLimit = Math.Min(limit, sortedList.Count);
                return sortedList.Take(actualLimit).ToArray();
            }
            else
            {
                return new long[] { };
            }
        }

        public static async Task<IEnumerable<long>> GetUserFriendRequestsByPage(long userId, int offset, int limit) {

            // Returns the senders of requests to userId. The join to `users` on the recipient
            // keeps only requests whose recipient exists. `ORDER BY (SELECT NULL)` imposes no
            // order, so which senders fall on which page is left to the database.
            var results = await DatabaseFramework.connection.QueryAsync<long>("SELECT sender_id FROM user_friend_request uf JOIN users u ON uf.recipient_id = u.id WHERE recipient_id = :uid ORDER BY (SELECT NULL) LIMIT :limit OFFSET :offset", new { uid = userId, offset = offset, limit = limit });

            if (!results.Any()) {
                return new long[] { };
            }

            return results;
        }

        /// <summary>
        /// Picks up to 9 friends for the home page. Friends in a game come first, then online
        /// friends, then the rest. Within each group they are ordered by username. For example, an
        /// offline "amy", an in-game "zed" and an online "bob" come out as zed, bob, amy.
        /// </summary>
        public static async Task<List<long>> GetHomePageSortedFriends(long userId)
        {
            var unsortedArr = await GetUserFriends(userId);

            if (unsortedArr.Length == 0)
            {
                return new List<long>();
            }

            var sortedFriends = unsortedArr
                .OrderByDescending(friendId => GameFramework.IsUserInAGame(friendId) ? 1 : 0)
                .ThenBy(friendId => UserFramework.IsOnlineNonAsync(friendId) ? 0 : 1)
                .ThenBy(friendId => UserFramework.GetUsernameByUserId(friendId))
                .ToList();

            return sortedFriends.Take(9).ToList(); // each offset has 9 friends
        }

        /// <summary>
        /// Reads the array directly, without creating a missing row. Because accepted friends are
        /// appended at the end, reversing the array puts the most recent first before 9 are taken.
        /// </summary>
        public static List<long> GetNewest9Friends(long userId)
        {

            var friendsQuery = DatabaseFramework.connection.QuerySingleOrDefaultAsync($"SELECT friends FROM user_friend WHERE user_id = :uid", new {uid = userId}).Result;

            long[] resultFriends = friendsQuery.friends;

            if (resultFriends.Length == 0)
            {
                return new List<long>();
            }

            // Reverses the fetched array in place, which affects only the local copy that the
            // query returned.
            Array.Reverse(resultFriends);

            return resultFriends.ToList().Take(9).ToList(); // each offset has 9 friends
        }

        public static async Task<bool> IsUserAtMaxFriends(long userId)
        {
            // Counts at or above FriendCap are treated as full. With FriendCap at 200, a count of
            // 199 returns false and 200 returns true.
            if (await GetUserFriendCount(userId) >= FriendCap)
            {
                return true;
            }

            return false;
        }

    }
}

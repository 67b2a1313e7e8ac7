/*
 * User lookups over the users, sessions, authtickets and users_feeds tables. GetAllUserFeeds reads
 * the newest 100 feed rows. For each one it loads the sender's row on a second connection to add
 * follower counts, presence and badge fields. The session and ticket lookups map a token to a user
 * id, returning a boxed long when found and a NotFoundResult otherwise, so callers must check the
 * type. The other getters read one column of a user's row and fall back to a fixed value when no
 * row exists.
 */
using Microsoft.AspNetCore.Mvc;
using System.Text.Json;
using Npgsql;
using Microsoft.AspNetCore.Authentication;
using System.Security.Policy;
using System.Net;
using System.Runtime.Intrinsics.Arm;


namespace web_trunk.Web.Framework.Website
{
    public partial class UserFramework : ControllerBase
    {
        public static object GetAllUserFeeds()
        {
            var conn = DatabaseFramework.connection;
            // ORDER BY ID DESC takes the highest ids first, which are the most recently inserted
            // posts.
            string query = "SELECT * FROM users_feeds ORDER BY ID DESC LIMIT 100";
            NpgsqlCommand cmd = new NpgsqlCommand(query,conn);
            var reader = cmd.ExecuteReader();
            var feeds = new List<object>();
            var senderConn = DatabaseFramework.connection; // the senders' look-ups share one connection, each reader closed before the next
            while (reader.Read())
            {
                var senderQuery = "SELECT * FROM users WHERE id = @id";
                NpgsqlCommand senderCmd = new NpgsqlCommand(senderQuery, senderConn);
                senderCmd.Parameters.AddWithValue("@id", long.Parse(reader["senderid"].ToString()));
                var senderReader = senderCmd.ExecuteReader();
                long UserIdL;
                long NumberFollowsL;
                long NumberFollowingsL;
                long UserPresenceTypeL;
                string UserLastLocationL;
                bool VerifiedBadgeL;
                // A sender with no users row adds nothing, so that post is left out of the result.
                while (senderReader.Read())
                {
                    UserIdL = long.Parse(senderReader["id"].ToString());
                    NumberFollowsL = long.Parse(senderReader["numberfollows"].ToString());
                    NumberFollowingsL = long.Parse(senderReader["numberfollowings"].ToString());
                    UserPresenceTypeL = long.Parse(senderReader["currentuserpresence"].ToString());
                    UserLastLocationL = senderReader["currentplacename"].ToString();
                    VerifiedBadgeL = bool.Parse(senderReader["isbuildersclubmember"].ToString());
                    
                    // The fields mix sender data and post data. UserBiblioteca carries the
                    // sender's id.
                    feeds.Add(new
                    {
                        UserBiblioteca=UserIdL,
                        NumberFollows=NumberFollowsL,
                        NumberFollowings=NumberFollowingsL,
                        userPresence=UserPresenceTypeL,
                        lastLocation=UserLastLocationL,
                        verifiedBadge=VerifiedBadgeL,
                        postedon=reader["timestamp"],
                        postedText=reader["status"],
                        playerToken=reader["senderid"],
                        Username=reader["senderusername"]
                    });
                }
                // The reader is closed before the next sender query, because the shared connection
                // allows one open reader at a time.
                senderReader.Close();
            }
            // No posts, or no posts whose sender still exists, gives 204 instead of an empty list.
            return feeds.Count == 0 ? new NoContentResult() : new OkObjectResult(feeds);
        }
        private static object ReturnErrorCodeStatus002(int code = 0, string message = "Unauthorized")
        {
            // The status is always 200; the code and message travel in the body.
            return new OkObjectResult(new
            {
                Code = code,
                Message = message,
            });
        }

        private static object GetUserIdFromCookie002(string Cookie)
        {
            var conn = DatabaseFramework.connection;
            string query = "SELECT * FROM sessions WHERE cookie = @cookie";
            NpgsqlCommand cmd = new NpgsqlCommand(query,conn);
            cmd.Parameters.AddWithValue("@cookie", Cookie);
            var reader = cmd.ExecuteReader();
            // The first matching session wins, and the connection is closed before returning.
            while (reader.Read())
            {
                long id = long.Parse(reader["userid"].ToString());
                conn.Close();
                return id;
            }
            // When no session matches, this returns a NotFoundResult object rather than null or
            // zero, so a (long) cast on it throws.
            return new NotFoundResult();
        }
        private static object GetUserIdByTicket002(string ticket)
        {
            var conn = DatabaseFramework.connection;
            // This has the same shape as the cookie lookup, but searches authtickets.
            string query = "SELECT * FROM authtickets WHERE authticket = @cookie";
            NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
            cmd.Parameters.AddWithValue("@cookie", ticket);
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                long id = long.Parse(reader["userid"].ToString());
                conn.Close();
                return id;
            }
            return new NotFoundResult();
        }

        public static string GetUsernameByUserId(long userId)
        {
            var conn = DatabaseFramework.connection;
            string query = "SELECT * FROM users WHERE id = @id";
            NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
            cmd.Parameters.AddWithValue("@id", userId);
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                string username = reader["username"].ToString();
                conn.Close();
                return username;
            }
            // A missing user gives the text [ Deleted ].
            return "[ Deleted ]";
        }

        public static string GetJoinDateByUserId(long userId)
        {
            var conn = DatabaseFramework.connection;
            string query = "SELECT * FROM users WHERE id = @id";
            NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
            cmd.Parameters.AddWithValue("@id", userId);
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // joindate comes back in its text form, so the format follows the server's
                // culture.
                string joinDate = reader["joindate"].ToString();
                conn.Close();
                return joinDate;
            }
            return "[ Deleted ]";
        }
        public static long GetAccountAgeFromUserId(long PlayerUserID)
        {
            var conn = DatabaseFramework.connection;
            string query = "SELECT * FROM users WHERE id = @id";
            NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
            cmd.Parameters.AddWithValue("@id", PlayerUserID);
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                string joinDate = reader["joindate"].ToString();
                conn.Close();
                // This counts whole days from the stored join date to now in UTC. Example: joining
                // 10.5 days ago gives 10. A missing user gives 1.
                return ((DateTime.UtcNow - Convert.ToDateTime(joinDate)).Days);
            }
            return 1;
        }

        private static string GetUserMembership002(long userId)
        {
            var conn = DatabaseFramework.connection;
            string query = "SELECT * FROM users WHERE id = @id";
            NpgsqlCommand cmd = new NpgsqlCommand(query,conn);
            cmd.Parameters.AddWithValue("@id", userId);
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // This returns before Close, leaving the connection to the request-end disposal.
                return reader["accounttype"].ToString();
            }
            conn.Close();
            // The fallback text is not Administrator, so IsStaff002 treats an unknown user as
            // non-staff.
            return "Account Type not found";
        }
        private static bool DoesSessionExist002(string cookie)
        {
            var conn = DatabaseFramework.connection;
            string query = "SELECT * FROM sessions WHERE cookie = @cookie";
            NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
            cmd.Parameters.AddWithValue("@cookie", cookie);
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Any row means the session exists. The connection is closed on both paths.
                conn.Close();
                return true;
            }
            conn.Close();
            return false;
        }
    }
}

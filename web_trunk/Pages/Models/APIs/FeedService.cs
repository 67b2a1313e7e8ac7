using Dapper;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models.APIs;

public static partial class DatabaseConns
{
    // the status updates the home page shows (users_feeds, where /home/updatestatus writes them)
    public static class FeedService
    {
        public static IEnumerable<dynamic> FetchLatestFeeds()
        {
            using var conn = DatabaseFramework.connection;
            return conn.Query("SELECT id, senderid, senderusername, status, timestamp FROM users_feeds ORDER BY id DESC LIMIT 100").ToList();
        }
    }
}

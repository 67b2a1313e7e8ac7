using Dapper;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models.APIs;

public static partial class DatabaseConns
{
    public static class GlobalUserInfo
    {
        public static UserData FetchUserInfoFromDatabase(long userId)
        {
            using var conn = DatabaseFramework.connection;
            return conn.QueryFirstOrDefault<UserData>(
                "SELECT id, username, description AS blurb, joindate AS creation_date FROM users WHERE id = @userId",
                new { userId });
        }
    }
}

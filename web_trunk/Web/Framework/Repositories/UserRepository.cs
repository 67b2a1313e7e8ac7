using Dapper;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Repositories;

// users by name or id; null when there is no such user
public static class UserRepository
{
    private const string Columns = "id, username, description AS blurb, joindate AS creation_date";

    public static UserData GetUser(string username)
    {
        using var conn = DatabaseFramework.connection;
        return conn.QueryFirstOrDefault<UserData>($"SELECT {Columns} FROM users WHERE lower(username) = lower(@username)", new { username });
    }

    public static UserData GetUser(long userId)
    {
        using var conn = DatabaseFramework.connection;
        return conn.QueryFirstOrDefault<UserData>($"SELECT {Columns} FROM users WHERE id = @userId", new { userId });
    }
}

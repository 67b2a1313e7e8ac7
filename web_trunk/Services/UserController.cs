using Dapper;
using web_trunk.Objects;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Services;

// the users as 002's frameworks look them up: by id, or by the cookie of a live session; null when there is none
public static class UserController
{
    const string UserSelect = "SELECT users.id, users.username, users.robux AS currency_robux FROM users";

    public static async Task<rbx_user> GetUserById(long userId)
    {
        await using var conn = DatabaseFramework.connection;
        return await conn.QueryFirstOrDefaultAsync<rbx_user>($"{UserSelect} WHERE users.id = @userId", new { userId });
    }

    public static async Task<rbx_user> GetUserByCookie(string cookie)
    {
        await using var conn = DatabaseFramework.connection;
        return await conn.QueryFirstOrDefaultAsync<rbx_user>(
            $"{UserSelect} INNER JOIN sessions ON sessions.id = users.id WHERE sessions.key = @cookie AND sessions.expiration > now()",
            new { cookie });
    }
}

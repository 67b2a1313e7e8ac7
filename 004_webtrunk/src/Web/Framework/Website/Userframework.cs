using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Database;
using web_trunk.Web.Framework.Models;

namespace web_trunk.Web.Framework.Website;

public class UserFramework : ControllerBase
{
    public static async Task<bool> DoesUserExist(long assetId)
    {
        await using var con = DatabaseManager.GetConnection();
        await using var cmd = new NpgsqlCommand("SELECT Id FROM Users WHERE Id=@id", con);
        cmd.Parameters.AddWithValue("id", assetId);

        return (await cmd.ExecuteReaderAsync()).HasRows;
    }

    /// <summary>
    /// Checks if the user has a cookie set.
    /// </summary>
    /// <param name="request">The request</param>
    /// <returns>True if logged in, false if not logged in</returns>
    public static bool IsLoggedIn(HttpRequest request) => request.Cookies[".ROBLOSECURITY"] != null && DoesSessionExist(request.Cookies[".ROBLOSECURITY"]);

    public static dynamic GetAllUserFeeds()
    {
        return null;
    }

    public static dynamic ReturnErrorCodeStatus(int code = 0, string message = "Unauthorized")
    {
        return new
        {
            code, message
        };
    }

    public static dynamic GetUserIdFromCookie(string Cookie)
    {
        if (string.IsNullOrEmpty(Cookie))
            return ReturnErrorCodeStatus();

        using var con = DatabaseManager.GetConnection();
        using var command = new NpgsqlCommand("SELECT Id FROM sessions WHERE Key=@cookie AND Expiration > NOW()", con);
        con.Open();
        command.Parameters.AddWithValue("cookie", Cookie);
        var reader = command.ExecuteReader();

        return reader.HasRows ? Convert.ToInt64(command.ExecuteScalar()) : ReturnErrorCodeStatus();
    }

    public static async Task<bool> IsOnline(long uid)
        =>
            (await PlayerFramework.GetServerForPlayer(uid))?.Success ==
            true; // Could probably query database LastOnline, but how would that work if they're in studio?

    public static long GetUserIdByTicket(string ticket)
    {
        using var con = DatabaseManager.GetConnection();
        using var cmd = new NpgsqlCommand("SELECT Id FROM Sessions WHERE AuthTicket=@authTicket", con);
        cmd.Parameters.AddWithValue("authTicket", ticket);
        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ? Convert.ToInt64(cmd.ExecuteScalar()) : 0;
    }

    public static string GetUsernameByUserId(long userId)
    {
        using var con = DatabaseManager.GetConnection();
        using var cmd = new NpgsqlCommand("SELECT Username FROM Users WHERE Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", userId);
        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ? (string)cmd.ExecuteScalar() : null;
    }

    public static string GetUserDescriptionByUserId(long userId)
    {
        using var con = DatabaseManager.GetConnection();
        using var cmd = new NpgsqlCommand("SELECT Description FROM Users WHERE Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", userId);
        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ? (string)cmd.ExecuteScalar() : null;
    }

    public static string GetJoinDateByUserId(long userId)
    {
        using var con = DatabaseManager.GetConnection();
        using var cmd = new NpgsqlCommand("SELECT Joindate FROM Users WHERE Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", userId);
        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ?
            ((DateTime)cmd.ExecuteScalar()).ToString("d/M/yyyy")
            : null;
    }

    public static int GetUserAccountStatusInt(long userId)
    {
        var con = DatabaseManager.GetConnection();

        using var cmd = new NpgsqlCommand("SELECT AccountStatus FROM Users WHERE Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", userId);

        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ? (int)cmd.ExecuteScalar() : -1;
    }

    public static string GetLastOnlineByUserId(long userId, bool format = true)
    {
        var con = DatabaseManager.GetConnection();

        using var cmd = new NpgsqlCommand("SELECT LastActive FROM Users WHERE Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", userId);
        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ? format
                ? ((DateTime)cmd.ExecuteScalar()).ToString("d/M/yyyy")
                : Convert.ToString(cmd.ExecuteScalar())
            : null;
    }

    /// <summary>
    /// Gets the total days the user has been signed up for. 
    /// </summary>
    public static long GetAccountAgeFromUserId(long PlayerUserID)
    {
        var con = DatabaseManager.GetConnection();

        using var cmd = new NpgsqlCommand("select AccountAge from Users where Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", PlayerUserID);
        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ? Convert.ToInt64((DateTime.Now - (DateTime)cmd.ExecuteScalar()).TotalDays) : -1;
    }

    public static string GetUserMembership(long userId)
    {
        var con = DatabaseManager.GetConnection();

        var cmd = new NpgsqlCommand("select Membership from Users where Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", userId);
        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ? ((MembershipType)Convert.ToInt32(cmd.ExecuteScalar())).ToString() : "None";
    }

    public static int GetUserMembershipInt(long userId)
    {
        using var con = DatabaseManager.GetConnection();

        using var cmd = new NpgsqlCommand("select Membership from Users where Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", userId);
        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ? Convert.ToInt32(cmd.ExecuteScalar()) : 0;
    }

    public static bool DoesSessionExist(string cookie)
    {
        var con = DatabaseManager.GetConnection();

        using var cmd = new NpgsqlCommand("select Id from Sessions where Key=@key", con);
        cmd.Parameters.AddWithValue("key", cookie);
        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows;
    }
}

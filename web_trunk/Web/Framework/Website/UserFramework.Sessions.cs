/*
 * Session and user lookups on the Sessions and Users tables through DatabaseFramework.connection.
 * A session counts only when its Key equals the cookie and its Expiration is later than NOW().
 * Per-user getters return a fallback when no row matches: null, -1, 0 or "None".
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Models;

namespace web_trunk.Web.Framework.Website;

public partial class UserFramework
{
    /// <summary>
    /// True when any Users row has this id.
    /// </summary>
    public static async Task<bool> DoesUserExist(long userId)
    {
        await using var con = DatabaseFramework.connection;
        await using var cmd = new NpgsqlCommand("SELECT Id FROM Users WHERE Id=@id", con);
        cmd.Parameters.AddWithValue("id", userId);

        return (await cmd.ExecuteReaderAsync()).HasRows;
    }

    /// <summary>
    /// Checks if the user has a cookie set.
    /// </summary>
    /// <param name="request">The request</param>
    /// <returns>True if logged in, false if not logged in</returns>
    public static bool IsLoggedIn(HttpRequest request) => request.Cookies[".ROBLOSECURITY"] != null && DoesSessionExist(request.Cookies[".ROBLOSECURITY"]);

    private static dynamic GetAllUserFeeds004()
    {
        return null;
    }

    /// <summary>
    /// With no arguments this gives code 0 and message "Unauthorized".
    /// </summary>
    public static dynamic ReturnErrorCodeStatus(int code = 0, string message = "Unauthorized")
    {
        return new ErrorResponse
        {
            Code = code, Message = message
        };
    }

    /// <summary>
    /// A null or empty cookie skips the query. The result is a long id for an unexpired session,
    /// otherwise an ErrorResponse, so callers must check its type before using it as a number.
    /// </summary>
    public static dynamic GetUserIdFromCookie(string Cookie)
    {
        if (string.IsNullOrEmpty(Cookie))
            return ReturnErrorCodeStatus();

        using var con = DatabaseFramework.connection;
        using var command = new NpgsqlCommand("SELECT Id FROM sessions WHERE Key=@cookie AND Expiration > NOW()", con);
        command.Parameters.AddWithValue("cookie", Cookie);
        var result = command.ExecuteScalar();

        return result != null ? Convert.ToInt64(result) : ReturnErrorCodeStatus();
    }

    /// <summary>
    /// Only a non-null result with Success true counts as online; a null result compares as not
    /// equal to true.
    /// </summary>
    private static async Task<bool> IsOnline004(long uid)
        =>
            (await PlayerFramework.GetServerForPlayer(uid))?.Success ==
            true; // Could probably query database LastOnline, but how would that work if they're in studio?

    /// <summary>
    /// The ticket lookup has no expiration check, unlike the cookie lookup, and returns 0 when
    /// nothing matches.
    /// </summary>
    public static long GetUserIdByTicket(string ticket)
    {
        using var con = DatabaseFramework.connection;
        using var cmd = new NpgsqlCommand("SELECT Id FROM Sessions WHERE AuthTicket=@authTicket", con);
        cmd.Parameters.AddWithValue("authTicket", ticket);
        var result = cmd.ExecuteScalar();

        return result != null ? Convert.ToInt64(result) : 0;
    }

    /// <summary>
    /// HasRows decides between a value and null, and the value comes from running the same query
    /// again through ExecuteScalar.
    /// </summary>
    private static string GetUsernameByUserId004(long userId)
    {
        using var con = DatabaseFramework.connection;
        using var cmd = new NpgsqlCommand("SELECT Username FROM Users WHERE Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", userId);
        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ? (string)cmd.ExecuteScalar() : null;
    }

    private static string GetUserDescriptionByUserId004(long userId)
    {
        using var con = DatabaseFramework.connection;
        using var cmd = new NpgsqlCommand("SELECT Description FROM Users WHERE Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", userId);
        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ? (string)cmd.ExecuteScalar() : null;
    }

    /// <summary>
    /// Formats as "d/M/yyyy": day and month without leading zeros, then a four-digit year.
    /// </summary>
    private static string GetJoinDateByUserId004(long userId)
    {
        using var con = DatabaseFramework.connection;
        using var cmd = new NpgsqlCommand("SELECT Joindate FROM Users WHERE Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", userId);
        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ?
            ((DateTime)cmd.ExecuteScalar()).ToString("d/M/yyyy")
            : null;
    }

    /// <summary>
    /// Returns -1 with no row. The cast needs the column to come back as a 32-bit integer.
    /// </summary>
    private static int GetUserAccountStatusInt004(long userId)
    {
        var con = DatabaseFramework.connection;

        using var cmd = new NpgsqlCommand("SELECT AccountStatus FROM Users WHERE Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", userId);

        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ? (int)cmd.ExecuteScalar() : -1;
    }

    /// <summary>
    /// format true gives "d/M/yyyy"; false gives the value's default string form.
    /// </summary>
    private static string GetLastOnlineByUserId004(long userId, bool format = true)
    {
        var con = DatabaseFramework.connection;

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
    private static long GetAccountAgeFromUserId004(long PlayerUserID)
    {
        // Convert.ToInt64 rounds the days to the nearest whole number, halves going to even: 10.5
        // gives 10 and 11.5 gives 12. The span is measured from local DateTime.Now, and -1 means
        // no row.
        var con = DatabaseFramework.connection;

        using var cmd = new NpgsqlCommand("select AccountAge from Users where Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", PlayerUserID);
        con.Open();
        var reader = cmd.ExecuteReader();

        return reader.HasRows ? Convert.ToInt64((DateTime.Now - (DateTime)cmd.ExecuteScalar()).TotalDays) : -1;
    }

    /// <summary>
    /// The number is cast to MembershipType and its name returned; a number with no enum name comes
    /// back as digits. No row gives "None".
    /// </summary>
    public static string GetUserMembership(long userId)
    {
        using var con = DatabaseFramework.connection;

        var cmd = new NpgsqlCommand("select Membership from Users where Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", userId);
        var result = cmd.ExecuteScalar();

        return result != null ? ((MembershipType)Convert.ToInt32(result)).ToString() : "None";
    }

    /// <summary>
    /// Raw membership number, or 0 when no row matches.
    /// </summary>
    public static int GetUserMembershipInt(long userId)
    {
        using var con = DatabaseFramework.connection;

        using var cmd = new NpgsqlCommand("select Membership from Users where Id=@userId", con);
        cmd.Parameters.AddWithValue("userId", userId);
        var result = cmd.ExecuteScalar();

        return result != null ? Convert.ToInt32(result) : 0;
    }

    /// <summary>
    /// Same expiry rule as GetUserIdFromCookie. IsLoggedIn relies on this check.
    /// </summary>
    public static bool DoesSessionExist(string cookie)
    {
        using var con = DatabaseFramework.connection;

        using var cmd = new NpgsqlCommand("select Id from Sessions where Key=@key and Expiration > NOW()", con);
        cmd.Parameters.AddWithValue("key", cookie);
        var reader = cmd.ExecuteReader();

        return reader.HasRows;
    }
}

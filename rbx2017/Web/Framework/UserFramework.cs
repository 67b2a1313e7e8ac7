/*
 * Static helpers for pages and controllers: they turn the session cookie header into a user id,
 * read Users columns by userid, compute account age in days, check Sessions for a cookie and build
 * error bodies. Each lookup builds a parameterized select with CSharpSQL's Selecter on a
 * ConnectionProviderArray connection. Callers get the id from GetUserIdFromCookie first.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;

namespace rbx2017.Web.Framework;


public class UserFramework : ControllerBase
{
    /// <summary>
    /// Code 0, the default, returns null. Any other code gives an errors array with one entry whose
    /// retry_after is 64 for 429 and 32 otherwise.
    /// </summary>
    public static object? ReturnErrorCodeStatus(int code=0,string message="Unauthorized") =>
        code != 0 ? new {
            errors = new[] {
                new {
                    code = code,
                    message = message,
                    retry_after = code == 429 ? 64 : 32
                }
            }
        } : null;

    public static object? GetUserIdFromCookie(string Cookie) 
    { 
        string userId;

        // A null header counts as empty. Each pair is tried in order whatever its name, and the
        // first value found in Sessions wins.
        foreach (var cookie in (Cookie ?? "").Split("; "))
        {
            // Only the text between the first and second '=' is used as the value, and pairs
            // without '=' are skipped.
            var split = cookie.Split('=');
            if (split.Length < 2) continue;

            userId = CSharpSQL.SQL.Selecter.Build()
            .text(@"""{column}"" FROM ""{table}"" WHERE ""{src}"" = @cookie")
            .column("userId")
            .table("Sessions")
            .compile("cookie")
            .Result(new Models.ConnectionProviderArray().Connect(), r => r.GetInt64(0).ToString(), ("@cookie", split[1]));
            
            // The id comes back boxed as object, so callers unbox it with (long).
            if (UserFramework.DoesSessionExist(split[1]) && long.TryParse(userId, out var id)) return id;
        }

        return null;
    }

    public static string? GetUsernameByUserId(long userId) => 
        CSharpSQL.SQL.Selecter.Build()
        .text(@"""{column}"" FROM ""{table}"" WHERE ""{src}"" = @userId")
        .column("username")
        .table("Users")
        .compile("userid")
        .Result(new Models.ConnectionProviderArray().Connect(), r => r.GetString(0), ("@userId", userId));

    public static string? GetJoinDateByUserId(long userId) => 
        CSharpSQL.SQL.Selecter.Build()
        .text(@"""{column}"" FROM ""{table}"" WHERE ""{src}"" = @userId")
        .column("joinDate")
        .table("Users")
        .compile("userid")
        .Result(new Models.ConnectionProviderArray().Connect(), r => r.GetString(0), ("@userId", userId));

    public static long GetAccountAgeFromUserId(long PlayerUserID)
    {
        var stringResult = CSharpSQL.SQL.Selecter.Build()
        .text(@"""{column}"" FROM ""{table}"" WHERE ""{src}"" = @userId")
        .column("joinDate")
        .table("Users")
        .compile("userid")
        .Result(new Models.ConnectionProviderArray().Connect(), r => r.GetString(0), ("@userId", PlayerUserID));

        // A missing or unparsable join date makes DateTime.Parse throw.
        var date = DateTime.Parse(stringResult!);

        var timespan = DateTimeOffset.Now.Subtract(date);
        // Days counts whole days only, so a join 36 hours ago gives 1.
        return timespan.Days;
    }

    public static string? GetUserMembership(long userId) =>
        CSharpSQL.SQL.Selecter.Build()
        .text(@"""{column}"" FROM ""{table}"" WHERE ""{src}"" = @userId")
        .column("membership")
        .table("Users")
        .compile("userid")
        .Result(new Models.ConnectionProviderArray().Connect(), r => r.GetString(0), ("@userId", userId));

    public static bool DoesSessionExist(string cookie)
    {
        var connection = new Models.ConnectionProviderArray();
        connection.Connect();

        var data = CSharpSQL.SQL.Selecter.Build()
        .text(@"FROM ""{table}"" WHERE ""{src}"" = @cookie")
        .star()
        .table("Sessions")
        .compile("cookie")
        .Execute(connection, ("@cookie", cookie));
        
        // The result is true when the first column of the Sessions row is not DB null.
        return !data.IsDBNull(0);
    }

}

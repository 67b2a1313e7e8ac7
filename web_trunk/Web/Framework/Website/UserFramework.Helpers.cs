using Dapper;
using Npgsql;
using web_trunk.Pages.Models;

namespace web_trunk.Web.Framework.Website;

public partial class UserFramework
{
    // a friends column of 004's friends table as a list (user ids stored shifted by one; 0 marks an empty slot)
    public static List<long> UnpackFriendColumn(long[] column) => new(column ?? []);

    // the users that the stored values of a friends column stand for; an empty slot or a user that
    // no longer exists gives RequestFramework.EmptyUser
    public static async Task<List<object>> NewFriendsForUserFromManyIds(IEnumerable<long> storedIds)
    {
        var friends = new List<object>();
        foreach (var storedId in storedIds)
        {
            var userId = storedId - 1;
            if (storedId > 0 && await DoesUserExist(userId))
                friends.Add(new { Id = userId, Username = GetUsernameByUserId(userId), IsOnline = await IsOnline(userId) });
            else
                friends.Add(RequestFramework.EmptyUser);
        }
        return friends;
    }

    // the user's robux (users.robux; 0 when there is no such user)
    public static long GetBalance(long userId)
    {
        using var conn = DatabaseFramework.connection;
        return conn.ExecuteScalar<long?>("SELECT robux FROM users WHERE id = @userId", new { userId }) ?? 0;
    }

    // every row the reader has left, each as its column values
    public static List<object[]> ExtractAllResults(NpgsqlDataReader reader)
    {
        var results = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            results.Add(row.Select(v => v is DBNull ? null : v).ToArray());
        }
        return results;
    }

    // the rows of query, its parameters given as name, value, name, value...
    public static async Task<List<object[]>> FetchAll(string query, params object[] parameters)
    {
        await using var conn = DatabaseFramework.connection;
        await using var cmd = new NpgsqlCommand(query, conn);
        for (int i = 0; i + 1 < parameters.Length; i += 2)
            cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
        await using var reader = await cmd.ExecuteReaderAsync();
        return ExtractAllResults(reader);
    }

    // the first column of the first row of query as text (null when there is no row)
    public static async Task<string> fetchUserInfo(string query, params object[] parameters)
        => (await FetchAll(query, parameters)).FirstOrDefault()?[0]?.ToString();

    // runs query (parameters as name, value, name, value...); returns the rows it changed
    public static async Task<int> execute(string query, params object[] parameters)
    {
        await using var conn = DatabaseFramework.connection;
        await using var cmd = new NpgsqlCommand(query, conn);
        for (int i = 0; i + 1 < parameters.Length; i += 2)
            cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
        return await cmd.ExecuteNonQueryAsync();
    }

    // how the current request's user is authenticated for the website: OnlyWebsite with a live session,
    // else OnlyLauncher (only the launcher can log them in; the log-in page shows its form)
    public UnifiedAuthType site_authtype;

    [NonAction]
    public void AuthenticateUserForWebsite()
    {
        var request = new HttpContextAccessor().HttpContext?.Request;
        site_authtype = request != null && IsLoggedIn(request)
            ? UnifiedAuthType.OnlyWebsite
            : UnifiedAuthType.OnlyLauncher;
    }

    // the users in a game and the place each is in: GameFramework's map under the name 004's KillGameServer gives it
    public static Dictionary<long, long> CurrentUsersInGame => GameFramework.CurrentPlayersInGame;
}

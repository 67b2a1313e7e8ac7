using Dapper;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Services;

// the log-in sessions (table sessions: id = user id, key = cookie value, authticket, expiration)
public static class SessionService
{
    public class Session
    {
        public string Id { get; set; }        // the cookie value (sessions.key)
        public long SubjectId { get; set; }   // the user (sessions.id)
        public string AuthTicket { get; set; }
        public DateTime Expiration { get; set; }
    }

    private const string Columns = "key AS Id, id AS SubjectId, authticket AS AuthTicket, expiration AS Expiration";

    public static bool ExistsSession(string cookie) => GetSession(cookie) != null;

    // the live session whose cookie this is, or null
    public static Session GetSession(string cookie)
    {
        using var conn = DatabaseFramework.connection;
        return conn.QueryFirstOrDefault<Session>($"SELECT {Columns} FROM sessions WHERE key = @cookie AND expiration > now()", new { cookie });
    }

    // the user's newest live session, or null
    public static Session GetSession(long userId)
    {
        using var conn = DatabaseFramework.connection;
        return conn.QueryFirstOrDefault<Session>($"SELECT {Columns} FROM sessions WHERE id = @userId AND expiration > now() ORDER BY expiration DESC LIMIT 1", new { userId });
    }

    // a new session for the user, as the log-in makes it: 30 days, a fresh cookie and auth ticket
    public static void CreateSession(long userId)
    {
        string authTicket;
        do
        {
            authTicket = CookieRandomizationFramework.GenerateAuthTicket();
        } while (Sessions.DoesAuthTicketExist(authTicket).Result);

        using var conn = DatabaseFramework.connection;
        conn.Execute("INSERT INTO sessions (id, key, authticket, expiration) VALUES (@userId, @key, @authTicket, now() + make_interval(days => 30))",
            new { userId, key = CookieRandomizationFramework.GenerateCookie(), authTicket });
    }

    public static void ExpireSession(string id)
    {
        using var conn = DatabaseFramework.connection;
        conn.Execute("UPDATE sessions SET expiration = now() WHERE key = @id", new { id });
    }
}

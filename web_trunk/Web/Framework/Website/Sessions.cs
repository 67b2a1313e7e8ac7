using Dapper;

namespace web_trunk.Web.Framework.Website;

// the sessions table, as the log-in asks it
public static class Sessions
{
    // whether a session already holds this auth ticket (the log-in draws again until it is unique)
    public static async Task<bool> DoesAuthTicketExist(string authTicket)
    {
        await using var conn = DatabaseFramework.connection;
        return await conn.ExecuteScalarAsync<bool>("SELECT EXISTS (SELECT 1 FROM sessions WHERE authticket = @authTicket)", new { authTicket });
    }
}

using Npgsql;
using rbx2017.Web.Framework;

namespace rbx2017.Models;

// Its callers never close what Connect() gives them: each thread keeps one open connection and reuses it.
public class ConnectionProviderArray
{
    [ThreadStatic]
    private static NpgsqlConnection? connection;

    public NpgsqlConnection Connect()
    {
        if (connection?.State != System.Data.ConnectionState.Open)
            connection = DatabaseFramework.connection;
        return connection;
    }

    public static implicit operator NpgsqlConnection(ConnectionProviderArray provider) => provider.Connect();
}

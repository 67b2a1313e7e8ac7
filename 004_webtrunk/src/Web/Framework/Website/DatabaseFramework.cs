using Npgsql;

namespace web_trunk.Web.Framework.Website;

public static class DatabaseFramework
{
    static NpgsqlConnection _connection;
    static Mutex conn_mutex = new Mutex();

    public static void AcquireConnectionMutex(string debugReason)
    {
        conn_mutex.WaitOne();
    }

    public static void ReleaseConnectionMutex()
    {
        conn_mutex.ReleaseMutex();
    }

    public static NpgsqlConnection connection
    {
        get
        {
            conn_mutex.WaitOne();
            return _connection;
        }
    }

    public static NpgsqlConnection unsafeConnection
    {
        get { return _connection; }
    }

    public static List<string> tableNames { get; set; }
    public static Dictionary<string, List<string>> tableToColumnMap { get; set; }

    public static void Configure(string databaseConnectionString)
    {
        _connection = new NpgsqlConnection(databaseConnectionString);
        _connection.Open();
    }
}

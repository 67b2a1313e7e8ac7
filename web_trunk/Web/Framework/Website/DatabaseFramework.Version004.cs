/*
 * Holds one shared PostgreSQL connection, opened by Configure004, behind a Mutex. Reading
 * connection004 waits on the mutex without releasing it, so ReleaseConnectionMutex004 must follow
 * on the same thread. unsafeConnection004 skips the lock.
 */
using Npgsql;

namespace web_trunk.Web.Framework.Website;

public static partial class DatabaseFramework
{
    static NpgsqlConnection _connection;
    static Mutex conn_mutex = new Mutex();

    private static void AcquireConnectionMutex004(string debugReason)
    {
        conn_mutex.WaitOne();
    }

    private static void ReleaseConnectionMutex004()
    {
        conn_mutex.ReleaseMutex();
    }

    private static NpgsqlConnection connection004
    {
        get
        {
            conn_mutex.WaitOne();
            return _connection;
        }
    }

    private static NpgsqlConnection unsafeConnection004
    {
        get { return _connection; }
    }

    private static void Configure004(string databaseConnectionString)
    {
        _connection = new NpgsqlConnection(databaseConnectionString);
        _connection.Open();
    }
}

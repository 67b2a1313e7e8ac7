/*
 * Hands out PostgreSQL connections and records the schema. The connection getter opens a new
 * connection under a one-slot semaphore and ties it to the current request's disposal, or to a
 * list set up by RunInBackground, so callers can leave it open. unsafeConnection opens one with no
 * tracking, so its user must close it. Configure stores the connection string and must run before
 * either getter. It fills tableNames from pg_tables and tableToColumnMap from information_schema.
 */
using Npgsql;
using System.Collections.Generic;
using static System.Net.Mime.MediaTypeNames;


namespace web_trunk.Web.Framework.Website
{
    public static partial class DatabaseFramework
    {
        /// <summary>
        /// Initial and maximum count are both 1, so one thread at a time is inside the connection
        /// getter or any section bracketed by AcquireConnectionMutex.
        /// </summary>
        static SemaphoreSlim mutex = new SemaphoreSlim(1, 1);
        static string connectionString;
        // the connections opened by work that goes on after its request (RunInBackground)
        static AsyncLocal<List<NpgsqlConnection>> backgroundConnections = new AsyncLocal<List<NpgsqlConnection>>();

        public static void AcquireConnectionMutex(string debugReason)
        {
            // This blocks the calling thread with no timeout. SemaphoreSlim is not re-entrant, so
            // a holder that asks again waits on itself.
            mutex.Wait();
        }

        public static void ReleaseConnectionMutex()
        {
            mutex.Release();
        }

        public static NpgsqlConnection connection
        {
            get
            {
                AcquireConnectionMutex(nameof(connection));
                try
                {
                    var conn = new NpgsqlConnection(connectionString);
                    // Opening happens inside the semaphore, so connection setup is serialized
                    // across all callers.
                    conn.Open();
                    // closed when the request or background work that opened it ends: most callers never close it
                    var context = new HttpContextAccessor().HttpContext;
                    // RegisterForDispose disposes the connection once the response completes. With
                    // no request and no background list, the ?. skips tracking, and the connection
                    // stays open until its user closes it.
                    if (context != null) context.Response.RegisterForDispose(conn);
                    else backgroundConnections.Value?.Add(conn);
                    return conn;
                }
                finally
                {
                    // The release is in a finally, so a failed Open still frees the slot.
                    ReleaseConnectionMutex();
                }
            }
        }

        // runs work that goes on after its request has ended, and closes the connections it opened when it ends
        public static Task RunInBackground(Func<Task> work)
        {
            // SuppressFlow keeps the request's AsyncLocal values, including the accessor's
            // HttpContext, out of the task. The getter then sees a null context and uses the list
            // set below.
            using (ExecutionContext.SuppressFlow())
                return Task.Run(async () =>
                {
                    // The list is set inside the task, so it belongs to this work only. The
                    // finally disposes every connection it opened even if the work throws.
                    backgroundConnections.Value = new List<NpgsqlConnection>();
                    try { await work(); }
                    finally { backgroundConnections.Value.ForEach(conn => conn.Dispose()); }
                });
        }

        public static NpgsqlConnection unsafeConnection
        {
            get
            {
                // This getter does not take the semaphore and does not register the connection for
                // disposal.
                var conn = new NpgsqlConnection(connectionString);
                conn.Open();
                return conn;
            }
        }

        /// <summary>
        /// Configure fills this with every table outside pg_catalog.
        /// </summary>
        public static List<string> tableNames { get; set; }
        public static Dictionary<string, List<string>> tableToColumnMap { get; set; }




        public static void Configure(string databaseConnectionString)
        {
            connectionString = databaseConnectionString;

            // Register tables
            {
                using var conn = connection;
                // The ::text cast lets GetString(0) read the name column as a string.
                var query = "SELECT tablename::text FROM pg_tables WHERE schemaname != 'pg_catalog' AND tablename != 'pg_subscription_rel'";
                var cmd = new NpgsqlCommand(query, conn);
                var reader = cmd.ExecuteReader();
                tableNames = new List<string>();
                tableToColumnMap = new Dictionary<string, List<string>>();
                while (reader.Read())
                {
                    tableNames.Add(reader.GetString(0));
                }
            }

            // Register columns 
            foreach (var tableName in tableNames)
            {
                using var conn = connection;
                var query = "SELECT * FROM information_schema.columns WHERE table_name = @tableName";
                var cmd = new NpgsqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@tableName", tableName);
                var reader = cmd.ExecuteReader();
                var colList = new List<string>();
                while (reader.Read())
                {
                    // Ordinal 3 of information_schema.columns is column_name. Tables with the same
                    // name in different schemas have their columns merged into one list.
                    colList.Add(reader.GetString(3));
                }
                tableToColumnMap[tableName] = colList;
            }

            Console.WriteLine(@"[DATABASE]: Successfully Established Connection To DB");
        }
    }
}

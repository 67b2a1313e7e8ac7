using System.Data;
using Dapper;
using Npgsql;

namespace web_trunk.Web.Framework.Website;

// The shared database helpers of the frameworks (catalog, friends, games, filtering),
// each over a connection of its own from DatabaseFramework.connection.
public static class GenericFramework
{
    const int Attempts = 3;

    // runs a query, trying again while the database fails for a passing reason;
    // closing the reader closes its connection
    public static async Task<NpgsqlDataReader> RetryReaderAsync(
        string query,
        Func<NpgsqlCommand, NpgsqlCommand> configure,
        CommandBehavior behavior = CommandBehavior.Default
    )
    {
        for (int attempt = 1; ; attempt++)
        {
            var conn = DatabaseFramework.connection;
            try
            {
                var cmd = configure(new NpgsqlCommand(query, conn));
                cmd.Connection = conn;
                return await cmd.ExecuteReaderAsync(behavior | CommandBehavior.CloseConnection);
            }
            catch (NpgsqlException e) when (e.IsTransient && attempt < Attempts)
            {
                await conn.CloseAsync();
            }
            catch
            {
                await conn.CloseAsync();
                throw;
            }
        }
    }

    // the first column of the first row (null when there is no row), as ExecuteScalar gives it
    public static async Task<object> RetryScalarAsync(
        string query,
        Func<NpgsqlCommand, NpgsqlCommand> configure,
        CommandBehavior behavior = CommandBehavior.Default
    )
    {
        await using var reader = await RetryReaderAsync(query, configure, behavior);
        return await reader.ReadAsync() ? reader.GetValue(0) : null;
    }

    // runs the command that build makes on a new connection (query is its text when build leaves none)
    public static async Task<int> Update(string query, Func<NpgsqlConnection, NpgsqlCommand> build)
    {
        await using var conn = DatabaseFramework.connection;
        await using var cmd = build(conn);
        cmd.Connection = conn;
        if (string.IsNullOrEmpty(cmd.CommandText))
            cmd.CommandText = query;
        return await cmd.ExecuteNonQueryAsync();
    }

    public static Task<int> Insert(string query, Func<NpgsqlConnection, NpgsqlCommand> build) => Update(query, build);

    // an insert on a connection the caller holds
    public static int Insert(string query, NpgsqlConnection conn)
    {
        using var cmd = new NpgsqlCommand(query, conn);
        return cmd.ExecuteNonQuery();
    }

    // rows of select, narrowed by filter ("AND ..."), sorted by orderBy, page pageNumber (from 1) of
    // limit rows; a negative limit gives every row
    public static async Task<IEnumerable<dynamic>> ReturnSortedDataFromDatabase(
        string select,
        string filter,
        string orderBy,
        int limit,
        long pageNumber,
        bool descending = true
    )
    {
        var query = $"{select} WHERE TRUE {filter} ORDER BY {orderBy} {(descending ? "DESC" : "ASC")}";
        if (limit >= 0)
            query += $" LIMIT {limit} OFFSET {Math.Max(pageNumber - 1, 0) * limit}";
        await using var conn = DatabaseFramework.connection;
        return await conn.QueryAsync(query);
    }

    // the largest value of column among the rows that meet condition, 0 when none does
    public static long GetMaxValueFromTable(string table, string column, string condition)
    {
        using var conn = DatabaseFramework.connection;
        var max = conn.ExecuteScalar($"SELECT MAX({column}) FROM {table} WHERE {condition}");
        return max is null or DBNull ? 0 : Convert.ToInt64(max);
    }

    // the number of rows of table, narrowed by filter ("AND ...")
    public static long CountFromTable(string table, string filter)
    {
        using var conn = DatabaseFramework.connection;
        return conn.ExecuteScalar<long>($"SELECT COUNT(*) FROM {table} WHERE TRUE {filter}");
    }

    // hands a new connection to action and closes it afterwards
    public static void ArgumentedConnection(Action<NpgsqlConnection> action)
    {
        using var conn = DatabaseFramework.connection;
        action(conn);
    }
}

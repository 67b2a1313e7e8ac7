using Npgsql;

namespace web_trunk.Web.Framework.Website;

// one column of the users table, by user id (the column names come from the callers' code)
public static class DatabaseManager
{
    public static async Task<object> GetAtId(long id, string column)
    {
        await using var conn = DatabaseFramework.connection;
        await using var cmd = new NpgsqlCommand($"SELECT {column} FROM users WHERE id = @id", conn);
        cmd.Parameters.AddWithValue("id", id);
        var value = await cmd.ExecuteScalarAsync();
        return value is DBNull ? null : value;
    }

    public static async Task UpdateColumnAtId(long id, string column, object value)
    {
        await using var conn = DatabaseFramework.connection;
        await using var cmd = new NpgsqlCommand($"UPDATE users SET {column} = @value WHERE id = @id", conn);
        cmd.Parameters.AddWithValue("id", id);
        cmd.Parameters.AddWithValue("value", value ?? DBNull.Value);
        await cmd.ExecuteNonQueryAsync();
    }
}

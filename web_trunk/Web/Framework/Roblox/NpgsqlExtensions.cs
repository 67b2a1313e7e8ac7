using Npgsql;
using NpgsqlTypes;

namespace web_trunk.Web.Framework.Roblox;

// the short forms the client-call frameworks use for commands and readers
public static class NpgsqlExtensions
{
    public static void AddParameter(this NpgsqlCommand command, string name, object value)
        => command.Parameters.AddWithValue(name, value ?? DBNull.Value);

    public static void AddVarchar(this NpgsqlCommand command, string name, string value)
        => command.Parameters.Add(new NpgsqlParameter(name, NpgsqlDbType.Varchar) { Value = (object)value ?? DBNull.Value });

    public static long? GetInt64OrNull(this NpgsqlDataReader reader, string column)
        => reader[column] is DBNull ? null : Convert.ToInt64(reader[column]);

    public static int? GetInt32OrNull(this NpgsqlDataReader reader, string column)
        => reader[column] is DBNull ? null : Convert.ToInt32(reader[column]);

    public static string GetStringOrNull(this NpgsqlDataReader reader, string column)
        => reader[column] is DBNull ? null : Convert.ToString(reader[column]);

    // every row, each made into a value by read
    public static async Task<List<T>> ExecuteReaderListAsync<T>(this NpgsqlCommand command, Func<NpgsqlDataReader, T> read)
    {
        var values = new List<T>();
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
            values.Add(read(reader));
        return values;
    }

    // the first row made into a value by read, or the default when there is no row
    public static async Task<T> ExecuteScalarAsync<T>(this NpgsqlCommand command, Func<NpgsqlDataReader, T> read)
    {
        await using var reader = await command.ExecuteReaderAsync();
        return await reader.ReadAsync() ? read(reader) : default;
    }
}

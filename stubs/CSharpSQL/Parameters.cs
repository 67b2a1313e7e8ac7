// Stand-in for the CSharpSQL query builder, written from rbx2017's callers: how values become SQL parameters.
using Npgsql;
using NpgsqlTypes;

namespace CSharpSQL;

static class Parameters
{
    // null is SQL NULL; a string goes untyped, as a literal would, so PostgreSQL reads it as the column's type ("44" against a bigint).
    public static NpgsqlCommand Command(NpgsqlConnection connection, string sql, IEnumerable<(string name, object? value)> values)
    {
        var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in values)
        {
            var parameter = new NpgsqlParameter(name, value ?? DBNull.Value);
            if (value is string)
                parameter.NpgsqlDbType = NpgsqlDbType.Unknown;
            command.Parameters.Add(parameter);
        }
        return command;
    }
}

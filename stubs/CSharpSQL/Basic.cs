// Stand-in for the CSharpSQL query builder, written from rbx2017's callers: one-call selects and inserts on a connection.
// A model's table is its [Table] name (else its class name); columns fill its properties by name (Dapper).
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Dapper;
using Npgsql;

namespace CSharpSQL;

public static class Basic
{
    public static List<T> BasicSelect<T>(this NpgsqlConnection connection, string columns, string? where, Dictionary<string, object?>? values)
    {
        var table = typeof(T).GetCustomAttribute<TableAttribute>()?.Name ?? typeof(T).Name;
        var sql = $@"SELECT {columns} FROM ""{table}""" + (where is null ? "" : " WHERE " + where);
        using var command = Parameters.Command(connection, sql, values?.Select(v => (v.Key, v.Value)) ?? []);
        using var reader = command.ExecuteReader();
        return reader.Parse<T>().ToList();
    }

    public static List<T> BasicSelect<T>(this NpgsqlConnection connection, string columns, WhereBuilder where) =>
        connection.BasicSelect<T>(columns, where.Sql, where.Values);

    public static void BasicInsert(this NpgsqlConnection connection, string table, Dictionary<string, object?> values)
    {
        using var command = Insert(connection, table, values, "");
        command.ExecuteNonQuery();
    }

    // The new row's first column (its key).
    public static async Task<object?> InsertAndReturnId(this NpgsqlConnection connection, string table, Dictionary<string, object?> values)
    {
        await using var command = Insert(connection, table, values, " RETURNING *");
        return await command.ExecuteScalarAsync();
    }

    static NpgsqlCommand Insert(NpgsqlConnection connection, string table, Dictionary<string, object?> values, string returning)
    {
        var columns = string.Join(", ", values.Keys.Select(k => $@"""{k}"""));
        var names = string.Join(", ", values.Keys.Select((_, i) => "@v" + i));
        return Parameters.Command(connection, $@"INSERT INTO ""{table}"" ({columns}) VALUES ({names}){returning}",
            values.Values.Select((v, i) => ("@v" + i, v)));
    }
}

// Stand-in for the CSharpSQL query builder, written from rbx2017's callers: a SELECT from a text with
// {column}, {table} and {src} (the compared column) filled in, "SELECT" (and "*" after star()) put before it.
using System.Data.Common;
using Npgsql;

namespace CSharpSQL.SQL;

public class Selecter
{
    string _text = "", _column = "", _table = "", _sql = "";
    bool _star;

    public static Selecter Build() => new();

    public Selecter text(string text) { _text = text; return this; }
    public Selecter column(string column) { _column = column; return this; }
    public Selecter table(string table) { _table = table; return this; }
    public Selecter star() { _star = true; return this; }

    public Selecter compile(string src)
    {
        _sql = "SELECT " + (_star ? "* " : "") + _text.Replace("{column}", _column).Replace("{table}", _table).Replace("{src}", src);
        return this;
    }

    // The first row read by `read`, or null when there is none.
    public T? Result<T>(NpgsqlConnection connection, Func<NpgsqlDataReader, T> read, params (string, object?)[] values) where T : struct
    {
        using var reader = Reader(connection, values);
        return reader.Read() ? read(reader) : null;
    }

    public T? Result<T>(NpgsqlConnection connection, Func<DbDataReader, T> read, params (string, object?)[] values) where T : class
    {
        using var reader = Reader(connection, values);
        return reader.Read() ? read(reader) : null;
    }

    // Every row, as its column values.
    public async Task<List<object[]>> QueryAsync(NpgsqlConnection connection, params (string, object?)[] values)
    {
        await using var reader = Reader(connection, values);
        var rows = new List<object[]>();
        while (await reader.ReadAsync())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        return rows;
    }

    // The first row; with no row, every column is NULL.
    public FirstRow Execute(NpgsqlConnection connection, params (string, object?)[] values)
    {
        using var reader = Reader(connection, values);
        var row = new object[reader.FieldCount];
        if (reader.Read())
            reader.GetValues(row);
        return new FirstRow(row);
    }

    NpgsqlDataReader Reader(NpgsqlConnection connection, (string, object?)[] values)
    {
        return Parameters.Command(connection, _sql, values).ExecuteReader();
    }
}

public class FirstRow(object?[] values)
{
    public bool IsDBNull(int i) => values[i] is null or DBNull;
}

// Stand-in for the CSharpSQL query builder, written from rbx2017's callers: a WHERE clause built from conditions.
using CSharpSQL.Enums;

namespace CSharpSQL.Enums
{
    public enum CompareMode { Equal }
}

namespace CSharpSQL
{
    public class WhereBuilder
    {
        public string Sql { get; private set; } = "";
        public Dictionary<string, object?> Values { get; } = new();

        public static WhereBuilder Build(Func<WhereBuilder, WhereBuilder> conditions) => conditions(new WhereBuilder());

        public WhereBuilder condition(string column, CompareMode mode, object? value)
        {
            var name = "@w" + Values.Count;
            Values[name] = value;
            Sql += $@"""{column}"" = {name}";
            return this;
        }

        public WhereBuilder AND()
        {
            Sql += " AND ";
            return this;
        }
    }
}

/*
 * Masks listed words by swapping each one for a tagged marker, and checks usernames against the
 * users table. IsFiltered runs FilterString and reports whether anything changed. FilterString
 * reads the static ClientFilteredWords array, which must be assigned before any call.
 */
using System.Data;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;
using Npgsql;

namespace web_trunk.Web.Framework.Website;

public partial class FilteringFramework : ControllerBase
{
    public static string[] ClientFilteredWords;
    public static string[] WebFilteredWords;

    public static bool IsFiltered(string Text, string? Password = null)
    {
        return !Text.Equals("") && FilterString(Text) != Text;
    }

    public static async Task<bool> IsTaken(string username)
    {
        // Names under three characters report false without querying the database.
        if (username.Length < 3)
        {
            return false;
        }
        var reader = await GenericFramework.RetryReaderAsync(
            $"SELECT COUNT(*) FROM users WHERE username=@username LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("username", username);
                return cmd;
            },
            CommandBehavior.SequentialAccess
        );
        while (reader.Read())
        {
            // PostgreSQL names an unaliased COUNT(*) column "count".
            return ((long)reader["count"]) > 0;
        }
        return false;
    }

    public static string GetTaggedStringForWord(string word)
    {
        // For "ab" this yields "<<" + "b" + "_,,|>" + ">" = "<<b_,,|>>"; the word must be
        // non-empty.
        return ""
            + String.Concat(Enumerable.Repeat("<", word.Length))
            + word[word.Length - 1]
            + "_,,|>"
            + String.Concat(Enumerable.Repeat(">", word.Length - 1));
    }

    public static string FilterString(string Text)
    {
        foreach (var word in FilteringFramework.ClientFilteredWords)
        {
            // Replacements run in array order, so later words can also match text inside earlier
            // markers.
            Text = Text.Replace(word, FilteringFramework.GetTaggedStringForWord(word));
        }
        return Text;
    }
}

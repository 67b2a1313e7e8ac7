using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Services;

// the game's chat filter: the words of Content/Configuration/swearWords.json (read at start) become "#", for every age group
public static class ChatFilter
{
    public static object FilterString(string message)
    {
        foreach (var word in FilteringFramework.ClientFilteredWords)
            message = message.Replace(word, "#");
        return new { AgeUnder13 = message, Age13OrOver = message };
    }
}

using Newtonsoft.Json;

namespace web_trunk.Web.Services;

// the game's chat filter: the words of Content/Configuration/swearWords.json become "#", for every age group
public static class ChatFilter
{
    public static object FilterString(string message)
    {
        foreach (var word in JsonConvert.DeserializeObject<string[]>(File.ReadAllText("Content/Configuration/swearWords.json")))
            message = message.Replace(word, "#");
        return new { AgeUnder13 = message, Age13OrOver = message };
    }
}

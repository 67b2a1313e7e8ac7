using System.Text.Json;

namespace web_trunk.Web.Framework.Roblox;

// JSON text read into plain values: an object read as object or Dictionary<string, object> gives
// dictionaries, arrays object[], whole numbers long
public static class Json
{
    public static T Deserialize<T>(string json)
    {
        if (typeof(T) != typeof(object) && typeof(T) != typeof(Dictionary<string, object>))
            return JsonSerializer.Deserialize<T>(json);
        using var document = JsonDocument.Parse(json);
        return (T)ToValue(document.RootElement);
    }

    static object ToValue(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.Object => element.EnumerateObject().ToDictionary(property => property.Name, property => ToValue(property.Value)),
        JsonValueKind.Array => element.EnumerateArray().Select(ToValue).ToArray(),
        JsonValueKind.String => element.GetString(),
        JsonValueKind.Number => element.TryGetInt64(out var whole) ? (object)whole : element.GetDouble(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        _ => null
    };
}

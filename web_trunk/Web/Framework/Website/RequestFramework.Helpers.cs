using Newtonsoft.Json.Linq;
using web_trunk.Framework.Rendering;

namespace web_trunk.Web.Framework.Website;

public partial class RequestFramework
{
    // stands for an empty slot or a missing user in the lists UserFramework.NewFriendsForUserFromManyIds makes
    public static readonly object EmptyUser = new { };

    // the request's body, parsed as a JSON object (its fields index by name)
    public static async Task<dynamic> ParseBodyAsJson(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        return JObject.Parse(await reader.ReadToEndAsync());
    }

    // the id of the user whose live session the request's cookie is; 0 when there is none
    public static Task<long> GetAuthenticatedUserIdFromCookies(HttpRequest request)
        => Task.FromResult(SessionHandler.GetUserIdFromSession(request.Cookies[SessionHandler.IdentityName]) ?? 0L);

    // posts the JSON body to the address with the headers; the answer's body and its status code
    public static async Task<string[]> MakePostRequest(string url, string body, Dictionary<string, string> headers)
    {
        using var client = new HttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json")
        };
        foreach (var header in headers)
            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
        using var response = await client.SendAsync(request);
        return [await response.Content.ReadAsStringAsync(), ((int)response.StatusCode).ToString()];
    }
}
